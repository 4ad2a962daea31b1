/*
 * Declares what an implementer exposes to callers: a data provider, a frame manager, two integer
 * identifiers, message and question methods that return bool, process starting, logging, and
 * creating an object from a type name.
 */
using System;

namespace Normetro.Frame.Common
{
    public interface UIBase
    {
        IDataProvider DB
        {
            get;
        }

        bool ShowWarning(Exception ex);

        bool ShowWarning(string message, params object[] args);

        bool ShowMessage(string message, params object[] args);

        bool ShowQuestion(string message, params object[] args);

        FrameManager FM { get; }

        int CID { get; }

        int UserId { get; }

        void ProcessStart(string file);

        void ProcessStart(string file, string args);

        void Logger(int logType, string action, string detail);

        object CreateInstanceNull(string typeName);
    }
}
