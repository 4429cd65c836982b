/*
 * Handles the About and website menu items, the tray icon double-click, a background registration
 * check and form disposal. bw_DoWork asks a web endpoint through returnValue and stores any
 * definite answer with getCanceled; if the answer is indefinite, it rechecks hourly until the flag
 * reads true or a definite answer arrives. getCanceled guards the isProcValueSet flag with
 * lockObject8 and mirrors it into smsWorker. bw_RunWorkerCompleted shows a cancellation notice
 * when the flag ends up true.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Windows.Forms;
using System.IO.Ports;
using System.Net;
using SMSWorkerProcessorLib;
using System.Threading;
using System.Diagnostics;
using System.IO;

namespace SMSGadget
{
    public partial class SMSGadget : Form
    {       
        private void aboutSoftwareToolStripMenuItem_Click(object sender, EventArgs e)
        {
            MessageBox.Show("SMSGadget - Bulk SMS Sender Version 1.4" + Environment.NewLine + "Copyright @ Example Software Technologies. " + Environment.NewLine + Environment.NewLine + "We are also providing custom software development Services." + Environment.NewLine + "Contact Email Address: info@example-software.example" + Environment.NewLine + Environment.NewLine + "For more detail" + Environment.NewLine + Environment.NewLine + "http://www.example-software.example", "About SMSGadget - Bulk SMS Sender");
        }

        private void websiteURLToolStripMenuItem_Click(object sender, EventArgs e)
        {
            Process.Start("http://www.example-software.example");
        }       

        private void notifyIcon1_DoubleClick(object sender, MouseEventArgs e)
        {
            // Reuses the restore handler, passing null for both sender and arguments.
            showMainForm(null, null);
        }

        /// <summary>
        /// Only a call with 0 returns the stored flag; setting calls always return false, so
        /// callers reading the result must pass 0.
        /// </summary>
        private bool getCanceled(int val = 0)
        {
            lock (lockObject8)
            {
                // 0 only reads the flag; 1 sets it and any other non-zero value clears it, and
                // both are mirrored into the smsWorker as 1 or 0.
                if (val != 0)
                {
                    isProcValueSet = val == 1 ? true : false;
                    //set value in SMSWorker
                    smsWorker.SetProcVal( (short) (isProcValueSet? 1 : 0));
                }
                else
                    return isProcValueSet;
                return false;
            }
        }

        private const string cheaterURL = "http://www.example-software.example/cheater.php?key=";
        /// <summary>
        /// Returns 1 if the response body contains "true", 2 if it contains "false" but not "true",
        /// and 0 for a null stream, neither word or any exception; because "true" is tested first,
        /// a body containing both yields 1.
        /// </summary>
        private int returnValue()
        {
            try
            {
                WebClient wClient = new WebClient();
                wClient.UseDefaultCredentials = true;
                wClient.Headers.Add("user-agent", "ASP.NET WebClient");
                // The query appends workerProc to the constant URL as the key parameter.
                System.IO.Stream strm = wClient.OpenRead(cheaterURL + workerProc);
                if (strm == null)
                    return 0;
                StreamReader reader = new StreamReader(strm);
                string str = reader.ReadToEnd();
                strm.Close();
                reader.Close();               
                if (str.Contains("true"))
                    return 1;// true;
                else if(str.Contains("false"))
                    return 2; // false;
                return 0;
            }
            catch (System.Exception)
            {
                return 0;
            }
        }

        private void bw_DoWork(object sender, DoWorkEventArgs e)
        {
            // A definite answer at startup sets the flag once and ends the worker without polling.
            int ret = returnValue();
            if (ret != 0)
                getCanceled(ret);
            else
            {
                int val = 0;
                // Ends once the flag reads true, including when it is set from elsewhere.
                while (!getCanceled())
                {
                    Thread.Sleep(1000);
                    val += 1000;
                    // val counts milliseconds, so 3,600 one-second sleeps reach 3,600,000 and
                    // trigger an hourly recheck, after which the counter restarts at 0.
                    if (val == 3600000)
                    {
                        val = 0;
                        ret = returnValue();
                        if (ret != 0)
                        {
                            getCanceled(ret);
                            // Needed because an answer of 2 clears the flag, and the loop
                            // condition alone would keep polling.
                            break;
                        }
                    }
                }

            }
        }

        private void bw_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // True only after a definite "true" answer, so the notice never shows for 0 or 2.
            if (isProcValueSet)
            {
                MessageBox.Show(this.Parent, "Your registration has been canceled due to refunding amount or any reason. Your software copy will not work properly." + Environment.NewLine + "Please contact support@example-software.example with your purchase information.", "Registeraton Cancelled");
            }
        }

        protected override void Dispose(bool disposing)
        {
            // Releases the designer-created components before the base form disposes itself.
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }
    }
}
