/*
 * A delegate type taking a sender and the WPF DataObjectEventArgs of a data transfer.
 */
using System;
using System.Windows.Controls;
using System.Windows;

namespace SlingshotWPF.Code.Layout
{
    public delegate void MyPasteCommand(Object sender, DataObjectEventArgs e);
}
