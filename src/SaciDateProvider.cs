/*
 * Supplies the current time, falling back on a time read from the NIST daytime service when the
 * stored time and the local clock differ. A timer refreshes the stored time at once and then every
 * five minutes. GetInternetDate also refreshes on demand, under a lock, when the gap passes five
 * minutes.
 */
using System;
using System.Globalization;
using System.IO;
using System.Net.Sockets;

namespace SaciTokenUtils
{
    public class SaciDateProvider : ISaciDateProvider, IDisposable
    {
        private DateTime nisDate = DateTime.Now;
        private System.Threading.Timer timer;
        private object state = new object();
        public SaciDateProvider()
        {
            timer = new System.Threading.Timer(RefreshInternetDate, state, 0, 300000);
        }

        private void RefreshInternetDate(Object state)
        {
            // Within ten minutes the stored time is simply re-synced to the local clock, with no
            // network call.
            if (getLocalVsInetDiff() <= 10) { 
                nisDate = DateTime.Now;
                return;
            }
            try {
                
                TcpClient client = new TcpClient("time.nist.gov", 13);
                using (StreamReader sr = new StreamReader(client.GetStream()))
                {
                    // Takes 17 characters from offset 7 of the daytime reply, the yy-MM-dd
                    // HH:mm:ss part; with AssumeUniversal, ParseExact returns it converted to
                    // local time.
                    string dateTimeString = sr.ReadToEnd().Substring(7, 17);
                    nisDate = DateTime.ParseExact(dateTimeString, "yy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture, DateTimeStyles.AssumeUniversal);
                }
            }
            catch { nisDate = DateTime.Now; }
        }


        public DateTime GetInternetDate()
        {
            double diff = getLocalVsInetDiff();
            if (diff > 5) {
                
                lock (state)
                {
                    RefreshInternetDate(state);
                    diff = getLocalVsInetDiff();
                }
            } 
            if (diff > 5 ) {
                return nisDate;
            }
            return DateTime.Now;
        }


        private double getLocalVsInetDiff()
        {
            // Whole-minute distance between local time and the stored time, rounded up; the
            // absolute value turns -3 into 3.
            var r = Math.Ceiling(DateTime.Now.Subtract(nisDate).TotalMinutes);
            r = Math.Abs(r);
            return Math.Ceiling(r);
        }


        public void Dispose()
        {
            timer.Dispose();
        }
    }
}
