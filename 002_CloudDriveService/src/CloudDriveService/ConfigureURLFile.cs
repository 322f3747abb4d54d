/*
 * Serves a virtual file whose text is an Internet Shortcut pointing at this machine's HTTP
 * address, rebuilt on every access. Size and ReadFile each rebuild the text separately.
 */
using System;
using System.Text;
using Zenbevan.CloudAPI;

namespace CloudDriveService
{
    public class ConfigureURLFile:FileTreeItem
    {
        string content
        {
            get
            {
                try
                {
                    var c1 = $"[InternetShortcut]\r\nURL=http://{GlobalVars.GetLocalIPAddress()}";
                    // The port suffix is left off only when GlobalVars.httpPort is 80; otherwise
                    // Vars.EmbedHTTPServerPort is appended.
                    if (GlobalVars.httpPort==80)
                    {
                        return c1;
                    }
                    return c1 + $":{Vars.EmbedHTTPServerPort}";
                }catch
                {
                    // If the address lookup throws, the loopback address is used with the same
                    // port rule.
                    return "[InternetShortcut]\r\nURL=http://127.0.0.1" + (GlobalVars.httpPort == 80 ? "" : $":{Vars.EmbedHTTPServerPort}");
                }
            }
        }
        public override long Size => content.Length;

        public override DateTime CreateTime => DateTime.Now;

        public override DateTime AccessTime => DateTime.Now;

        public override DateTime WriteTime => DateTime.Now;
        public ConfigureURLFile( string name)
        {
            SetName(name);
            FileType = FileType.File;
            SetAllTimes(DateTime.Now);
        }

        public override int ReadFile(byte[] buffer, long offset, int count)
        {
            try
            {
                int ct = count;
                // With 40 characters, offset 30 and count 4096, ct becomes 10. An offset past the
                // end makes ct negative, so Substring throws and 0 is returned.
                if (offset + count >= content.Length)
                {
                    ct = (int)(content.Length - offset);
                }
                var data = content.Substring((int)offset, ct);
                Buffer.BlockCopy(Encoding.ASCII.GetBytes(data), 0, buffer, 0, data.Length);
                return data.Length;
            }catch
            {
                return 0;
            }
        }
    }
}
