/*
 * Appends timestamped lines to text files in a folder named 日志 under the application base
 * directory, creating the folder when it is missing. Three static entry points differ only in
 * target file and size policy: an undated Log.txt with no size limit, a per-day error file capped
 * at 10 MB, and a per-day general file capped at 5 MB. All three take the same static lock, so
 * calls from different threads are written one at a time. Every failure is swallowed, so callers
 * never see an exception from logging and a failed write leaves no line.
 */
using System;
using System.Linq;
using System.IO;

namespace EVMETOR.GLog
{
    public class GLog
    {
        /// <summary>
        /// One lock shared by all three writers keeps directory creation, attribute changes and
        /// appends from racing across methods.
        /// </summary>
        private static object _lock_log = new object();
        public static void WriteLog2(String strLog)
        {
            // Null or empty text writes nothing, not even a timestamp; the other two methods have
            // no such check.
            if (string.IsNullOrEmpty(strLog)) { return; }
            FileStream objFileStream = null;
            StreamWriter objStreamWriter = null;
            lock (_lock_log)
            {
                try
                {
                    #region 日志目录
                    string dir = String.Format(AppDomain.CurrentDomain.SetupInformation.ApplicationBase + "{0}", "日志");
                    // A single file that grows without limit, unlike the dated files below.
                    string fileFullPath = String.Format(@"{0}\Log.txt", dir);
                    #endregion

                    if (!Directory.Exists(dir))
                    {
                        Directory.CreateDirectory(dir);
                    }
                    //Log文件属性改为正常，读写状态
                    if (File.Exists(fileFullPath) && File.GetAttributes(fileFullPath) != FileAttributes.Normal)
                    {
                        // Any attribute value other than exactly Normal, such as ReadOnly or
                        // Archive, is reset so the append below is not refused.
                        File.SetAttributes(fileFullPath, FileAttributes.Normal);
                    }

                    //创建log文件
                    objFileStream = new FileStream(fileFullPath, FileMode.Append, FileAccess.Write);
                    objStreamWriter = new StreamWriter(objFileStream);
                    // Each entry is one line holding a millisecond timestamp, a tab and the text
                    // as given, so multi-line text continues without its own timestamp.
                    objStreamWriter.WriteLine(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff") + "\t" + strLog);
                    // Closing the writer flushes it before the stream is closed.
                    objStreamWriter.Close();
                    objFileStream.Close();
                }
                catch
                {
                    // Only cleanup happens here; the exception is discarded, so a locked or
                    // unwritable file loses this entry silently.
                    if (objStreamWriter != null)
                    {
                        objStreamWriter.Close();
                    }
                    if (objFileStream != null)
                    {
                        objFileStream.Close();
                    }
                }
            }
        }

        public static void RecordException(Exception ex)
        {
            FileStream objFileStream = null;
            StreamWriter objStreamWriter = null;
            lock (_lock_log)
            {
                try
                {
                    #region 日志目录
                    string dir = String.Format(AppDomain.CurrentDomain.SetupInformation.ApplicationBase + "{0}", "日志");
                    // The file name starts with the current date as yyyyMMdd, so a new error file
                    // begins with the first call on each new day.
                    string fileFullPath = String.Format(@"{0}\{1}Error.log", dir, DateTime.Now.ToString("yyyyMMdd"));
                    #endregion

                    #region 创建log文件
                    if (!Directory.Exists(dir))
                    {
                        Directory.CreateDirectory(dir);
                    }
                    //防止文件为只读状态，无法写入
                    if (File.Exists(fileFullPath) && File.GetAttributes(fileFullPath) != FileAttributes.Normal)
                    {
                        File.SetAttributes(fileFullPath, FileAttributes.Normal);
                    }

                    //当文件大于10M则删除
                    if (File.Exists(fileFullPath))
                    {
                        FileInfo fileInfo = new FileInfo(fileFullPath);
                        // Size in megabytes; for example 10,485,760 bytes gives exactly 10.0 and
                        // triggers deletion.
                        float length = fileInfo.Length / 1024.0f / 1024.0f;
                        if (length >= 10)
                        {
                            // Deletes the whole day's file rather than trimming it, so that day's
                            // earlier entries are lost and the append below starts a new file.
                            File.Delete(fileFullPath);
                        }
                    }

                    //创建log文件
                    objFileStream = File.Open(fileFullPath, FileMode.Append, FileAccess.Write);
                    string strData = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff") + "\t";
                    // Uses the exception's full ToString text, including type, message and stack
                    // trace; a null ex throws here and the catch closes the opened file with
                    // nothing written.
                    strData += ex.ToString();
                    objStreamWriter = new StreamWriter(objFileStream);
                    objStreamWriter.Write(strData + "\r\n");
                    objStreamWriter.Flush();
                    // Closing the writer also closes objFileStream, so the stream needs no
                    // separate close on success.
                    objStreamWriter.Close();
                    #endregion
                }
                catch
                {
                    if (objStreamWriter != null)
                    {
                        objStreamWriter.Close();
                    }
                    if (objFileStream != null)
                    {
                        objFileStream.Close();
                    }
                }
            }
        }
        public static void WriteLog(String str)
        {
            FileStream objFileStream = null;
            StreamWriter objStreamWriter = null;
            lock (_lock_log)
            {
                try
                {
                    #region 日志目录
                    string dir = String.Format(AppDomain.CurrentDomain.SetupInformation.ApplicationBase + "{0}", "日志");
                    // Same daily naming as the error file but ending in Log.log, so general and
                    // error entries for a day go to separate files.
                    string fileFullPath = String.Format(@"{0}\{1}Log.log", dir, DateTime.Now.ToString("yyyyMMdd"));
                    #endregion

                    #region 创建log文件
                    if (!Directory.Exists(dir))
                    {
                        Directory.CreateDirectory(dir);
                    }
                    //防止文件为只读状态，无法写入
                    if (File.Exists(fileFullPath) && File.GetAttributes(fileFullPath) != FileAttributes.Normal)
                    {
                        File.SetAttributes(fileFullPath, FileAttributes.Normal);
                    }

                    //当文件大于5M则删除
                    if (File.Exists(fileFullPath))
                    {
                        FileInfo fileInfo = new FileInfo(fileFullPath);
                        float length = fileInfo.Length / 1024.0f / 1024.0f;
                        // Half the error file's limit: a file of 5,242,880 bytes or more measures
                        // 5.0 and is deleted before this entry is written.
                        if (length >= 5)
                        {
                            File.Delete(fileFullPath);
                        }
                    }
                    //创建log文件
                    objFileStream = File.Open(fileFullPath, FileMode.Append, FileAccess.Write);
                    string strData = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff") + "\t";
                    strData += str;
                    objStreamWriter = new StreamWriter(objFileStream);
                    objStreamWriter.Write(strData + "\r\n");
                    objStreamWriter.Flush();
                    objStreamWriter.Close();
                    #endregion
                }
                catch
                {
                    // As in the other methods, failures are swallowed after releasing whatever was
                    // opened.
                    if (objStreamWriter != null)
                    {
                        objStreamWriter.Close();
                    }
                    if (objFileStream != null)
                    {
                        objFileStream.Close();
                    }
                }
            }
        }
    }
}
