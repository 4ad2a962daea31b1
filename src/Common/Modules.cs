/*
 * Holds modules indexed both by numeric ID and by module name, and builds filtered sub-collections
 * from them. Add registers each module in both dictionaries, so the two indexes stay in step,
 * while Count and enumeration come from the ID dictionary. GetSearch stores its result in a shared
 * view field that View then returns, so View reflects the last search until another one runs.
 * CompanyModules loads a separate collection from the database once per instance and caches it.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Data;

namespace Normetro.Frame.Common
{
    public class Modules : IEnumerable
    {
        private Dictionary<int, Module> _rows;
        /// <summary>
        /// Keyed by ModuleName exactly as passed to Add; the string indexer upper-cases its key
        /// before looking here.
        /// </summary>
        private Dictionary<string, Module> _rows2;
        private Modules view;

        private Modules _mods;

        public Modules()
        {
            _rows = new Dictionary<int, Module>();
            _rows2 = new Dictionary<string, Module>();
        }

        public void Add(Module Module)
        {
            // Dictionary.Add throws on a duplicate key; a module with a new ID but an existing
            // name is already in _rows when the second Add throws.
            _rows.Add(Module.ID, Module);
            _rows2.Add(Module.ModuleName, Module);
        }

        public bool Contains(int id)
        {
            return _rows.ContainsKey(id);
        }

        public bool Contains2(string ModuleName)
        {
            return _rows2.ContainsKey(ModuleName);
        }

        public bool Contains(Module Module)
        {
            // Uses the dictionary's default value equality, scanning every stored module.
            return _rows.ContainsValue(Module);
        }

        public int Count
        {
            get { return _rows.Count; }
        }

        public Module this[int id]
        {
            get
            {
                // An unknown ID yields null rather than an exception.
                if (_rows.ContainsKey(id))
                    return _rows[id];
                else
                    return null;
            }
        }

        public Module this[string moduleName]
        {
            get
            {
                // The lookup key is upper-cased, so "sys" and "SYS" both look up the key "SYS";
                // moduleName must not be null.
                moduleName = moduleName.ToUpper();
                if (_rows2.ContainsKey(moduleName))
                    return _rows2[moduleName];
                else
                    return null;
            }
        }

        public IEnumerator GetEnumerator()
        {
            return _rows.Values.GetEnumerator();
        }

        #region
        public Modules View
        {
            // Falls back to this collection until GetSearch has assigned a view.
            get { if (view == null) return this; else return view; }
        }

        public Modules GetSearch(string parent, string disp, string level, string grade)
        {
            // With all four filters empty the view is this collection itself, not a copy.
            if (parent == "" && disp == "" && level == "" && grade == "") view = this;
            else
            {
                view = new Modules();
                List<string> glevels = new List<string>();
                // parent is either a name, matched against modulename or dispname with quotes
                // doubled, or, when it starts with " IN", a clause appended after "where id"; each
                // ALLLEVEL returned becomes a prefix a module must match.
                if (parent != "")
                {
                    string safeParent = parent.Replace("'", "''");
                    string str = parent.StartsWith(" IN") ? "select distinct ALLLEVEL from sysmodule where id " + parent : "select distinct ALLLEVEL from sysmodule where isdel=0 and (modulename='" + safeParent + "' or dispname='" + safeParent + "')";
                    DataSet ds = Func.UI.DB.ExecuteDataSetStr(str);
                    foreach (DataRow row in ds.Tables[0].Rows)
                        glevels.Add(row[0].ToString());
                }

                foreach (Module m in this)
                {
                    // A module passes when each non-empty filter matches: disp as a substring of
                    // DispName, level as a prefix of AllLevel, grade equal to ModuleLevel after
                    // Func.ConvertInt.
                    if ((disp == "" || m.DispName.Contains(disp)) && (level == "" || m.AllLevel.StartsWith(level))
                         && !(grade != "" && m.ModuleLevel != Func.ConvertInt(grade)))
                    {
                        if (parent != "")
                        {
                            foreach (string l in glevels)
                                if (m.AllLevel.StartsWith(l))
                                {
                                    view.Add(m);
                                    // Stops at the first matching prefix so a module under several
                                    // parents is added once; a second Add of the same ID would
                                    // throw.
                                    break;
                                }
                        }
                        else
                            view.Add(m);
                    }
                }
            }

            return view;
        }

        public Modules GetSearchSub(string allLevel)
        {
            // Returns a new collection of level-3 modules under allLevel and leaves the shared
            // view untouched.
            Modules mods = new Modules();
            foreach (Module mod in this)
                if (mod.ModuleLevel == 3 && (mod.AllLevel.StartsWith(allLevel)))
                    mods.Add(mod);
            return mods;
        }
        #endregion

        public Modules CompanyModules
        {
            get
            {
                // Filled on first access from SysModule_Company with the current user id; nothing
                // in this class clears or reloads it afterwards.
                if (_mods == null)
                {
                    _mods = new Modules();
                    DataSet ds = Func.UI.DB.ExecuteTrans("SysModule_Company", Func.UI.UserId);
                    foreach (DataRow row in ds.Tables[0].Rows)
                        _mods.Add(new Module(row));
                }
                return _mods;
            }
        }
    }
}
