/*
 * Sends one ASCII command to a TCP endpoint, reads a single reply into Answer, then sends the
 * command a second time before closing. The outcome is the return value; on failure the exception
 * message is kept in ErrorString.
 */
using System;
using System.Text;
using System.Net.Sockets;

namespace GalmeBex
{
    class TCP_Tools
    {
        TcpClient ActiveTcp;
        public string ErrorString = "";
        /// <summary>
        /// Answer is appended to, not cleared. A command starting OA5 succeeds only when the reply
        /// is exactly 1/. ErrorString is not reset by a successful call.
        /// </summary>
        public bool TCPClient(string sHASP_IPAddress, Int32 sPortNumber, string Command, ref string Answer, string InfoForUpdate = null)
        {
            bool Status = false;
            try
            {
                string Message = Command;
                using (ActiveTcp = new TcpClient(sHASP_IPAddress, sPortNumber))
                using (NetworkStream ns = ActiveTcp.GetStream())
                {
                    ASCIIEncoding asen = new ASCIIEncoding();
                    byte[] ba = asen.GetBytes(Message);
                    if (InfoForUpdate == null) ns.Write(ba, 0, ba.Length);
                    else
                    {
                        // With InfoForUpdate, the command's first three bytes prefix the payload,
                        // so ABCDEF with XY sends ABCXY; Command needs at least three characters.
                        byte[] ba3 = new byte[InfoForUpdate.Length + 3];
                        ba3[0] = ba[0]; ba3[1] = ba[1]; ba3[2] = ba[2];

                        ASCIIEncoding asen2 = new ASCIIEncoding();
                        byte[] ba2 = asen2.GetBytes(InfoForUpdate);
                        for (int i = 0; i < InfoForUpdate.Length; i++)
                            ba3[i + 3] = ba2[i];
                        ns.Write(ba3, 0, ba3.Length);
                    }

                    int i2;

                    byte[] bytes = new byte[4096];

                    // Takes only what a single Read returns, up to 4096 bytes, one character per
                    // byte.
                    i2 = ns.Read(bytes, 0, 4096);
                    for (int i12 = 0; i12 < i2; i12++)
                        Answer = Answer + Convert.ToChar(bytes[i12]);

                    // The full original command is sent again, even when InfoForUpdate replaced it
                    // in the first send.
                    ns.Write(ba, 0, ba.Length);

                    Status = true;
                    if (Command.Substring(0, 3) == "OA5")
                        if (Answer != "1/")
                            Status = false;

                    ActiveTcp.Close();

               
                }
            }
            catch (Exception e)
            {
              ErrorString = e.Message;
                Status = false;
            }
            return Status;
        }
    }
}
