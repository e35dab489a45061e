/*
 * A fixed set of web destinations the UI can ask to open. The private constructor means only these
 * static instances exist. OpenUrl hands the address to the shell, which opens it with the default
 * handler for that address.
 */
using System;
using System.Diagnostics.Contracts;
using System.Diagnostics;

namespace Netperf_UI
{
    class Webpage
    {
        public string Url { get; private set; }
        private Webpage(string url)
        {
            Contract.Requires(!String.IsNullOrEmpty(url));
            Url = url;
        }

        public static readonly Webpage OpenCEIP = new Webpage("http://www.vendor.example");
        public static readonly Webpage EvaluateLowCostEdition = new Webpage("http://www.vendor.example");

        public static readonly Webpage CommunityLicenseLimitations = new Webpage("http://www.vendor.example");

        public static readonly Webpage AcquireNewLicense = new Webpage("http://www.vendor.example");


        public static readonly Webpage DownloadNewVersion = new Webpage("http://www.vendor.example");

        public void OpenUrl()
        {
            // Process.Start is given the address directly, and any exception it throws is not
            // caught here, so it reaches the caller.
            Process.Start(Url);
        }
    }
}
