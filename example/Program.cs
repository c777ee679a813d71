/*
 * For each command-line argument, writes it through WriteLog2 and WriteLog, then throws and
 * catches an InvalidOperationException carrying it so RecordException logs that exception.
 */
using System;
using EVMETOR.GLog;

namespace Example
{
    class Program
    {
        static void Main(string[] args)
        {
            foreach (string arg in args)
            {
                GLog.WriteLog2(arg);
                GLog.WriteLog(arg);
                try
                {
                    throw new InvalidOperationException(arg);
                }
                catch (Exception ex)
                {
                    GLog.RecordException(ex);
                }
            }
        }
    }
}
