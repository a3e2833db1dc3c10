/*
 * Delegate types for click, navigation and file-open events; only navigation takes WPF
 * RoutedEventArgs, while the others take plain EventArgs.
 */
using System;
using System.Windows;

namespace SlingshotWPF
{
    public delegate void ClickEventHandler(object sender, EventArgs e);
    public delegate void NavigatedEventHandler(object sender, RoutedEventArgs e);
    public delegate void OpenFileEventHandler(object sender, EventArgs e);
}
