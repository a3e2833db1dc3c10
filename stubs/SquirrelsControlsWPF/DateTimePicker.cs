// Stand-in for the maker's SquirrelsControlsWPF library (not the real library): a date with hour and minute
// entry (24-hour clock).
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace SquirrelsControlsWPF
{
    public class DateTimePicker : UserControl
    {
        private readonly DatePicker datePicker = new DatePicker();
        private readonly TextBox hourBox = new TextBox { Width = 28, MaxLength = 2 };
        private readonly TextBox minuteBox = new TextBox { Width = 28, MaxLength = 2 };
        private bool hasError;
        private bool isSetting;

        public event RoutedEventHandler DateTimeChanged;
        public event RoutedEventHandler HourGotFocus;
        public event RoutedEventHandler HourLostFocus;
        public event RoutedEventHandler MinuteGotFocus;
        public event RoutedEventHandler MinuteLostFocus;

        public DateTimePicker()
        {
            StackPanel panel = new StackPanel { Orientation = Orientation.Horizontal };
            panel.Children.Add(datePicker);
            panel.Children.Add(hourBox);
            panel.Children.Add(new TextBlock { Text = ":", VerticalAlignment = VerticalAlignment.Center });
            panel.Children.Add(minuteBox);
            Content = panel;
            BorderThickness = new Thickness(1);

            datePicker.SelectedDateChanged += (sender, e) => OnDateTimeChanged();
            hourBox.TextChanged += (sender, e) => OnDateTimeChanged();
            minuteBox.TextChanged += (sender, e) => OnDateTimeChanged();
            hourBox.GotFocus += (sender, e) => HourGotFocus?.Invoke(this, e);
            hourBox.LostFocus += (sender, e) => HourLostFocus?.Invoke(this, e);
            minuteBox.GotFocus += (sender, e) => MinuteGotFocus?.Invoke(this, e);
            minuteBox.LostFocus += (sender, e) => MinuteLostFocus?.Invoke(this, e);
        }

        // The date part of SelectedDateTime: null while the time is missing or not a valid one.
        public DateTime? SelectedDate
        {
            get { return SelectedDateTime?.Date; }
        }

        // The date with the typed hour and minute; null while the date is missing or the time is not a valid one.
        public DateTime? SelectedDateTime
        {
            get
            {
                int hour, minute;
                if (datePicker.SelectedDate == null || !int.TryParse(hourBox.Text, out hour) || !int.TryParse(minuteBox.Text, out minute)
                    || hour < 0 || hour > 23 || minute < 0 || minute > 59)
                {
                    return null;
                }
                return datePicker.SelectedDate.Value.Date.AddHours(hour).AddMinutes(minute);
            }
            set
            {
                isSetting = true;
                datePicker.SelectedDate = value?.Date;
                hourBox.Text = value?.ToString("HH") ?? "";
                minuteBox.Text = value?.ToString("mm") ?? "";
                isSetting = false;
                OnDateTimeChanged();
            }
        }

        public bool HasError
        {
            get { return hasError; }
            set
            {
                hasError = value;
                BorderBrush = value ? Brushes.Red : Brushes.Transparent;
            }
        }

        public void FocusHour()
        {
            hourBox.Focus();
        }

        public void FocusMinute()
        {
            minuteBox.Focus();
        }

        public void SetHourCursor(int position)
        {
            hourBox.CaretIndex = Math.Min(position, hourBox.Text.Length);
        }

        public void SetMinuteCursor(int position)
        {
            minuteBox.CaretIndex = Math.Min(position, minuteBox.Text.Length);
        }

        private void OnDateTimeChanged()
        {
            if (!isSetting)
            {
                DateTimeChanged?.Invoke(this, new RoutedEventArgs());
            }
        }
    }
}
