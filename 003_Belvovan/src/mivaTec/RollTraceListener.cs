/*
 * Writes trace output to a file whose name carries a timestamp prefix, and can start a new file
 * after a set number of hours. The constructor splits an optional $N suffix off the configured
 * path, opens the first file and sets the first deadline. Write and WriteLine then check that
 * deadline before writing and swap in a new writer once it has passed.
 */
using System;
using System.Linq;
using System.IO;
using System.Diagnostics;
using System.Security.Principal;

namespace mivaTec
{
    public class RollTraceListener : TextWriterTraceListener
    {
        double _dRollHours;
        DateTime _nextDateTime;
        string _sOrigfilePAth = string.Empty;

        public RollTraceListener(string pfilePath)
        {
            int lastTokenInd = 0;
            int tokenLen = 0;
            double derivRollHours = 0;
            string numVal = string.Empty;
            // For example, app.log$24 gives path app.log and 24 roll hours. With no $, or with $
            // at index 0, the path stays whole and roll hours stay zero, which turns rolling off.
            // A non-numeric suffix throws.
            lastTokenInd = pfilePath.LastIndexOf("$");
            if (lastTokenInd > 0)
            {
                _sOrigfilePAth = pfilePath.Substring(0, lastTokenInd);
                tokenLen = pfilePath.Length - lastTokenInd - 1;
                if (!Double.TryParse(pfilePath.Substring(lastTokenInd + 1, tokenLen), out derivRollHours))
                {
                    throw new ArgumentException(@"Numeric value type (number of rollover hours) is required after $-sign.
                                                 Please check configuration file");
                }
                else
                    _dRollHours = derivRollHours;
            }
            else
            {
                _sOrigfilePAth = pfilePath;
            }
            SetNewWriter();
            _nextDateTime = DateTime.Now.AddHours(_dRollHours);
        }


        public override void Write(string value)
        {
            if (_dRollHours > 0)
                CheckDate();
            base.Write(value);
        }
        public override void WriteLine(string value)
        {
            if (_dRollHours > 0)
                CheckDate();
            base.WriteLine(value);
        }
        string GetRollPath()
        {
            string sRetVal = string.Empty;
            DateTime dt = new DateTime();
            dt = DateTime.Now;
            string fileNoExtPath = Path.GetFileNameWithoutExtension(_sOrigfilePAth);
            string fileDir = Path.GetDirectoryName(_sOrigfilePAth);
            string fileExtPath = Path.GetExtension(_sOrigfilePAth);
            if (!string.IsNullOrEmpty(fileDir) && !Directory.Exists(fileDir))
            {
                // The directory is created with impersonation reverted to the process identity.
                using (WindowsIdentity.Impersonate(IntPtr.Zero))
                {
                    Directory.CreateDirectory(fileDir);
                }
            }
            // The name is the original file name prefixed with the current time to the minute, as
            // in yyyy-MM-dd-HH.mm-app.log.
            return Path.Combine(fileDir ?? string.Empty, string.Concat(DateTime.Now.ToString("yyyy-MM-dd-HH.mm-"), fileNoExtPath, fileExtPath));
        }
        void SetNewWriter()
        {
            string filename = GetRollPath();
            // Append mode lets a reopen within the same minute continue the existing file.
            this.Writer = new StreamWriter(filename, true);
        }
        private void CheckDate()
        {
            if (DateTime.Now > _nextDateTime)
            {
                // The next deadline counts from now, not from the missed one. The old writer is
                // flushed and closed before the new file opens.
                _nextDateTime = DateTime.Now.AddHours(_dRollHours);
                this.Writer.Flush();
                this.Writer.Close();
                this.SetNewWriter();            
            }
        }
    }
}
