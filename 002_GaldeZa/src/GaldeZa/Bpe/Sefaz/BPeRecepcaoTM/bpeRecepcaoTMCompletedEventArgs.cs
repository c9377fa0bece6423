/*
 * Delegate and event data for the asynchronous completion of the TM reception call, carrying the
 * reply node.
 */
using System;
using System.ComponentModel;
using System.Xml;

namespace GaldeZa.Bpe.Sefaz.BPeRecepcaoTM
{
    public delegate void bpeRecepcaoTMCompletedEventHandler(object sender, bpeRecepcaoTMCompletedEventArgs e);

    public class bpeRecepcaoTMCompletedEventArgs : AsyncCompletedEventArgs
    {
        private readonly object[] results;

        internal bpeRecepcaoTMCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState)
            : base(exception, cancelled, userState)
        {
            this.results = results;
        }

        public XmlNode Result
        {
            get
            {
                // Throws first if the call failed or was cancelled, so a value comes back only
                // after a successful call.
                RaiseExceptionIfNecessary();
                return (XmlNode)results[0];
            }
        }
    }
}
