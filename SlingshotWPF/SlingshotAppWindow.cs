/*
 * Tracks open windows in a static collection that is created on first add. AddToOpenWindows
 * ignores null and windows already present, so each window appears at most once.
 * RemoveFromOpenWindows ignores null and windows that are not present.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Collections.ObjectModel;
using System.Windows;
using System.Text.RegularExpressions; // for regex
using SlingshotCLI;
using System.Windows.Media.Animation;
using System.Globalization; // for CultureInfo
using System.Windows.Markup;
using Newtonsoft.Json.Linq;// for parsing json
using System.Web; // for HttpUtility for decoding session JSON
using System.Windows.Threading;
using System.Media;

namespace SlingshotWPF
{
    public static class SlingshotAppWindow
    {
        /// <summary>
        /// The public setter lets callers replace the collection or set it to null;
        /// AddToOpenWindows recreates it when it is null.
        /// </summary>
        public static Collection<Window> OpenWindows
        {
            get;
            set;
        }

        public static void AddToOpenWindows(Window window)
        {
            if (window == null)
            {
                return;
            }
            if (OpenWindows == null)
            {
                OpenWindows = new Collection<Window>();
            }
            if (!OpenWindows.Contains(window))
            {
                OpenWindows.Add(window);
            }

        }

        public static void RemoveFromOpenWindows(Window window)
        {
            if (window == null)
            {
                return;
            }
            // Remove is called only for a window already present, so removing the same window
            // twice does nothing the second time.
            if (OpenWindows != null && OpenWindows.Contains(window))
            {
                OpenWindows.Remove(window);
            }
        }
    }
}
