/*
 * Loads a native library from a path and hands out delegates for its exported functions. The
 * constructor loads it and raises an error if the handle is zero. Invoke then looks up a function
 * by name and wraps it as a delegate of the given type. UnLoad releases the handle, so Invoke and
 * the delegates it returns are used only before UnLoad.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace Normetro.Frame.WinUI {
    /// <summary>
    /// DLL调用类,本类通过读取DLL库中的函数首地址实现API功能的调用
    /// </summary>
    public class DLLMsdi {
        [DllImport("kernel32.dll")]
        private static extern IntPtr LoadLibrary(string path);//装入DLL库
        [DllImport("kernel32.dll")]
        private static extern IntPtr GetProcAddress(IntPtr lib, String funcName);//得到函数在DLL中的地址
        [DllImport("kernel32.dll")]
        private static extern bool FreeLibrary(IntPtr lib);//卸DLL

        private IntPtr hLib;//DLL库指针
        /// <summary>
        /// 构建方法
        /// </summary>
        /// <param name="DLLPath">Dll的完整路径</param>
        public DLLMsdi(String DLLPath) {
            try { hLib = LoadLibrary(DLLPath); } catch (TypeLoadException) { } //装入DLL库（没有 kernel32 或其中没有 LoadLibrary 的系统上也算装入失败）
            // A zero handle covers both a failed load and the TypeLoadException caught above, so
            // either way the error is reported here.
            if (hLib == IntPtr.Zero) Normetro.Frame.Common.Func.ThrowExp("找不到设备接口库 " + DLLPath + "！");
        }
        public void UnLoad() { FreeLibrary(hLib); }//卸载dll 
        /// <summary>
        /// 调用DLL功能
        /// </summary>
        /// <param name="APIName">函数名称</param>
        /// <param name="t">要生成的委托对象</param>
        public Delegate Invoke(string APIName, Type t) {
            // An unknown name gives a zero pointer, which GetDelegateForFunctionPointer rejects
            // with an exception.
            IntPtr api = GetProcAddress(hLib, APIName);//读取函数指针
            return (Marshal.GetDelegateForFunctionPointer(api, t));//将函数转化成委托调用
        }
    }

}
