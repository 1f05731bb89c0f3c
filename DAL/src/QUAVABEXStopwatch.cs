/*
 * Times a method and its parts with two stopwatches. EndPart adds each part's name and elapsed
 * milliseconds to a list, and EndMethod clears that list when the method took longer than the
 * given limit.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Media;

namespace DAL
{
    public class QUAVABEXStopwatch
    {
        /// <summary>
        /// Default threshold in milliseconds for EndMethod.
        /// </summary>
        const int LIMIT_MS = 120;

        Stopwatch swMethod = new Stopwatch();
        Stopwatch swPart = new Stopwatch();
        List<String> sOut = new List<string>();

        public void StartMethod()
        {
            swMethod.Restart();
        }
        public void EndMethod(String sMethodName, int iMinMS = LIMIT_MS)
        {
            swMethod.Stop();
            if (swMethod.ElapsedMilliseconds > iMinMS)
            {
                foreach (String s in sOut)
                {
                }
                sOut.Clear();
            }
        }
        public void StartPart()
        {
            swPart.Restart();
        }
        public void EndPart(String sPartName, int iMinMS = 0)
        {
            swPart.Stop();
            sOut.Add("                       " + sPartName + " -- " + swPart.ElapsedMilliseconds);
        }

    }

}
