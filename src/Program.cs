/*
 * Reads the input path from the token after "-i" and runs Manager.convertFile on a thread named
 * "Main Thread". With no usable -i nothing is converted, and "-h" only prints text.
 */
using log4net;
using Newtonsoft.Json;
using System;
using System.Linq;
using System.Threading;

namespace Converter
{
    class Program
    {
        [STAThread]
        static void Main(string[] args)
        {
            if (args.Contains("-h")) Console.WriteLine("帮助信息");
            // 输入文件
            string inFile = null;
            for (int i = 0; i < args.Length; i++)
            {
                switch (args[i])
                {
                    case "-i": // 输入文件
                        if (i + 1 < args.Length) inFile = args[i + 1];
                        break;
                }
            }

            if (inFile != null)
            {
                // A new thread is foreground by default, so the process stays alive until the
                // conversion finishes even though Main returns.
                Thread mainThread = new Thread(() =>
                {
                    Manager.convertFile(inFile);
                }) { Name = "Main Thread" };
                mainThread.Start();
                return;
            }
        }
    }
}
