/*
 * Entry point that runs in one of three modes chosen by the arguments. With four arguments it
 * converts a saved cube file to HTML, and optionally on to Excel, then opens the result without
 * starting any UI. A single -auto argument runs the AutoSvr form unless another process with the
 * same name is found, in which case that window is brought forward instead. Any other arguments
 * show the login dialog and start the online or offline main form, depending on its result.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows.Forms;
using Normetro.Frame.Common;
using System.Reflection;
using AxDynamiCubeLib;
using log4net.Config;
using System.Net;

namespace Normetro.Frame.WinUI
{
    static class Program
    {
        [DllImport("User32.dll")]
        private static extern bool ShowWindowAsync(IntPtr hWnd, int cmdShow);

        [DllImport("User32.dll")]
        private static extern bool SetForegroundWindow(IntPtr hWnd);

        private const int SW_SHOWNOMAL = 1;

        [STAThread]
        static void Main(string[] args)
        {
            // Arguments are mode, base path without extension, format number and level; base path
            // C:\t\r uses r.cub, r.html and r.xlsx in C:\t. Mode "ExportHtml" stops at HTML, and
            // any other mode continues to Excel.
            if (args.Length == 4)
            {
                string fileXls = args[1] + ".xlsx", fileHtml = args[1] + ".html", fileCube = args[1] + ".cub";
                short level = Func.ConvertShort(args[3], 0);
                int format = Func.ConvertInt(args[2]);
                AxDCube cube = new AxDCube();
                // An ActiveX host must have its control created before its methods such as Load
                // can be called.
                cube.CreateControl();
                cube.Load(fileCube);
                DataCube.Cube2Html(cube, fileHtml, format);
                //转存为UTF16编码
                File.WriteAllText(fileHtml, File.ReadAllText(fileHtml, Encoding.Default), Encoding.Unicode);
                if (args[0] == "ExportHtml") OpenFile(fileHtml);
                else
                {
                    DataCube.Html2Excel(fileHtml, fileXls, level);
                    OpenFile(fileXls);
                }
            }
            else
            {
                XmlConfigurator.Configure();
                ServicePointManager.DefaultConnectionLimit = 50;// 针对该进程
                string str1 = Const.MD53, str2 = Const.MD52;
                if (args.Length == 1 && args[0] == "-auto") RunAuto();
                else RunPC(args);
            }
        }

        // Opening the written file is a courtesy: with no program for it (no desktop) the run still succeeds.
        private static void OpenFile(string file)
        {
            try { Process.Start(file); }
            catch (System.ComponentModel.Win32Exception) { }
        }

        public static void RunAuto()
        {
            Process instance = RuningInstance();
            if (instance == null)
            {
                Application.Run(AutoSvr.Instance);
                Application.Exit();
            }
            else
            {
                MessageBox.Show("亿博士服务已经在运行中。。。");
                HandleRunningInstance(instance);
            }
        }

        public static void RunPC(string[] args)
        {
            Application.EnableVisualStyles();
            CheckLogin login = new CheckLogin();
            login.Tag = args;
            login.Open();
            // OK starts the online main form and Yes the offline one; any other result exits
            // without showing a main window.
            if (login.DialogResult == DialogResult.OK)
                Application.Run(FormMain.Instance);
            else if (login.DialogResult == DialogResult.Yes)
                Application.Run(OffFormMain.Instance);
            Application.Exit();
        }



        /// <summary>
        /// Restores the other instance's window with show command 1, then brings it to the
        /// foreground.
        /// </summary>
        private static void HandleRunningInstance(Process instance)
        {
            ShowWindowAsync(instance.MainWindowHandle, SW_SHOWNOMAL);
            SetForegroundWindow(instance.MainWindowHandle);
        }

        /// <summary>
        /// Returns the first process with the same name but a different id that passes the path
        /// comparison, or null when none does.
        /// </summary>
        private static Process RuningInstance()
        {
            Process currentProcess = Process.GetCurrentProcess();
            Process[] processesByName = Process.GetProcessesByName(currentProcess.ProcessName);
            foreach (var process in processesByName)
            {
                if (process.Id != currentProcess.Id)
                {
                    if (Assembly.GetExecutingAssembly().Location.Replace("/", "\\") == currentProcess.MainModule.FileName)
                    {
                        return process;
                    }
                }
            }
            return null;
        }
    }
}
