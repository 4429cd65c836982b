// Stand-in for the maker's worker/licence COM component (SMSWorkerProcessorLib.SMSWorker). It is
// always the unregistered free version: Initialize never returns what IsSMSDriverWorking returns,
// Activate never what IsRegistrationOK returns, and every message gets the free version's line.
using System;

namespace SMSWorkerProcessorLib
{
    public class SMSWorker
    {
        private const int DriverWorking = 1;

        private const int RegistrationOK = 1;

        private short procVal;

        public int IsSMSDriverWorking()
        {
            return DriverWorking;
        }

        public int Initialize(int windowHandle, string fileServer)
        {
            return 0;
        }

        public string GetWorkerProc()
        {
            return "SMSWorkerProcessor:" + Environment.MachineName;
        }

        public int GetProcVal()
        {
            return procVal;
        }

        public void SetProcVal(short value)
        {
            procVal = value;
        }

        public int Activate()
        {
            return 0;
        }

        public int IsRegistrationOK()
        {
            return RegistrationOK;
        }

        public string GetFormatedMessage(string message)
        {
            return GetFormatedMessage(message, 0);
        }

        public string GetFormatedMessage(string message, int formatIndex)
        {
            return message + Environment.NewLine + "Sent by SMSGadget";
        }

        public void Stop()
        {
        }
    }
}
