namespace fc_talking_manager_org_datalib
{
    using System;
    using System.Text;
    using System.IO;

    public class fc_talking_manager_logger
    {
        /// <summary>
        /// log 고정 path
        /// </summary>
        private static string _logDir = Environment.GetEnvironmentVariable("appdata") + "\\VeldaRel\\MessageCenterLog";

        /// <summary>
        /// log 파일의 base 이름, 이후 datetime이 붙고 .txt 확장자를 갖는다.
        /// </summary>
        private static string _fileBaseName = "TalkingManagerLogFile";

        /// <summary>
        /// 현재 쓰고 있는 최종 log file name
        /// </summary>
        private static string _targetFile;

        /// <summary>
        /// 모든 로그를 끄는 flag
        /// </summary>
        private static bool _bStop = false;

        ~fc_talking_manager_logger()
        {
        }

        /// <summary>
        /// log 기본 설정(로그 보관설정, 로그 파일을 구분하는데 사용하는 값을 설정)
        /// </summary>
        public static void Init()
        {
            if (!Directory.Exists(_logDir))
            {
                Directory.CreateDirectory(_logDir);
            }

            // Files in subfolders count toward the 200 as well. Only the order GetFiles returns
            // decides which files are deleted and which one is reused.
            string[] files = Directory.GetFiles(_logDir, "*.txt", SearchOption.AllDirectories);

            // With 200 or fewer files this is zero or negative and nothing is deleted; with 205
            // files the first 5 are removed.
            int deleteCnt = files.Length - 200; //200개 보관
            for (int i = 0; i < files.Length; i++)
            {
                if (i < deleteCnt)
                {
                    File.Delete(files[i]);
                }
                else
                {
                    // Only the last listed file can be reused, and only if its name contains the
                    // base name. Otherwise a new file is created below.
                    if (i == files.Length - 1)
                    {
                        if (files[i].IndexOf(_fileBaseName) != -1)
                        {
                            _targetFile = files[i].Substring(_logDir.Length + 1);
                        }
                    }
                }
            }
            // 1. 사용할 로그 파일이 없으면 새로 정한다.
             if (_targetFile == null || _targetFile.Length == 0)
             {
                 _targetFile = _fileBaseName + "_" + DateTime.Now.ToString("yyyyMMdd_HHmmss") + ".txt";
                //2. 최초의 기준이 되는 파일을 해당 경로에 그냥 만든다. 
                 File.Create(_logDir + "\\" + _targetFile).Close();
             }

        }

        /// <summary>
        /// 내부적으로 로그 남기는 길이를 더 이상 남기지 않음
        /// </summary>
        public static void StopAllLog()
        {
            _bStop = true;
        }

        /// <summary>
        /// 내부적으로 로그 남기는 길이를 다시 남김
        /// </summary>
        public static void Startlog()
        {
            _bStop = false;
        }

        /// <summary>
        /// 로그 쓰기
        /// </summary>
        /// <param name="format"></param>
        /// <param name="args"></param>
        public static void WriteLog(string format, params object[] args)
        {
            // While stopped, the message is not even formatted.
            if (_bStop)
            {
                return;
            }

            StringBuilder combine = new StringBuilder();
            combine.AppendFormat(format, args);

            WriteLogFile(combine.ToString());
        }

        /// <summary>
        /// 실제 로그 쓰기 처리 부분
        /// </summary>
        /// <param name="input"></param>
        private static void WriteLogFile(string input)
        {
            FileInfo fi = new FileInfo(_logDir + "\\" + _targetFile);

            // The limit is 5,242,880 bytes. It is checked before writing, so a file can pass it by
            // one entry.
            if (fi.Length > 5 * 1024 * 1024) //대략 5M정도 넘어가면 다른 파일에 쓰기
            {
                _targetFile = _fileBaseName + "_" + DateTime.Now.ToString("yyyyMMdd_HHmmss") + ".txt";

                string logFileName = _logDir + "\\" + _targetFile;
                File.Create(logFileName).Close();
                fi = new FileInfo(logFileName);       
            }

            // FileMode.Open needs an existing file, so Init must run before any write.
            using (var stream = fi.Open(FileMode.Open, FileAccess.ReadWrite, FileShare.ReadWrite))
            {
                StreamWriter sw = new StreamWriter(stream);
                // Opening starts at offset 0, so seeking to the end is what makes this an append.
                sw.BaseStream.Seek(0, SeekOrigin.End);

                sw.Write("\n[{0}] ", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss:fff"));
                sw.Write(input);

                sw.Flush();
                sw.Close();
            }
        }
    }
}
