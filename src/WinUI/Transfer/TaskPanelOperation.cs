/*
 * Data objects for a task panel. TaskPanelOperation describes one operation by its Guid string,
 * text and progress-bar style. The event argument classes carry that Guid together with, in turn,
 * nothing else, the added operation, an Error exception field, a progress percentage and message,
 * or a status message. Status is not set by the constructor, so it starts at the enum's default
 * value.
 */
using System;
using System.Windows.Forms;
using Normetro.Frame.WinUI;
using WeifenLuo.WinFormsUI.Docking;

namespace Normetro.Frame.WinUI.Transfer
{
    public class TaskPanelOperation
    {
        public TaskStatus Status;
        public string Text, Guid;
        public ProgressBarStyle ProgressStyle;

        public TaskPanelOperation(string Guid, string Text, ProgressBarStyle ProgressStyle)
        {
            this.Text = Text;
            this.Guid = Guid;
            this.ProgressStyle = ProgressStyle;
        }
    }

    public class TaskPanelOperationStartedEventArgs : EventArgs
    {
        public string Guid;

        public TaskPanelOperationStartedEventArgs(string Guid)
        {
            this.Guid = Guid;
        }
    }

    public class TaskPanelOperationAddedEventArgs : EventArgs
    {
        public TaskPanelOperation op;

        public TaskPanelOperationAddedEventArgs(TaskPanelOperation op)
        {
            this.op = op;
        }
    }

    public class TaskPanelOperationEndedEventArgs : EventArgs
    {
        public string Guid;
        public Exception Error;

		public TaskPanelOperationEndedEventArgs(string Guid, Exception Error)
        {
            this.Guid = Guid;
            this.Error = Error;
        }
    }

    public class TaskPanelOperationProgressChangedEventArgs : EventArgs
    {
        public string Guid, Message;
        public int ProgressPercentage;

        public TaskPanelOperationProgressChangedEventArgs(string Guid, int ProgressPercentage, string Message)
        {
            this.Guid = Guid;
            this.ProgressPercentage = ProgressPercentage;
            this.Message = Message;
        }
    }

    public class TaskPanelStatusUpdate : EventArgs
    {
        public string Guid, Message;

        public TaskPanelStatusUpdate(string Guid, string Message)
        {
            this.Guid = Guid;
            this.Message = Message;
        }
    }
}
