using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using Newtonsoft.Json;
using System.Text.RegularExpressions;
using Newtonsoft.Json.Linq;

namespace SlingshotWPF.Code.Layout
{
    public class RCRect
    {
        public double X = 0;
        public double Y = 0;
        public double Width = 0;
        public double Height = 0;
        public RCRect(double X, double Y, double width, double height)
        {
            this.X = X;
            this.Y = Y;
            this.Width = width;
            this.Height = height;
        }

        /// <summary>
        /// Position goes into the left and top margin, with right and bottom set to zero, so the
        /// control lands at X,Y only where the parent lays out children from their top-left margin.
        /// </summary>
        public void Apply(Control control)
        {
            control.Margin = new Thickness(X, Y, 0, 0);
            control.Width = Width;
            control.Height = Height;
        }

        /// <summary>
        /// Canvas.SetLeft and SetTop are attached properties that take effect only when the
        /// element's parent is a Canvas.
        /// </summary>
        public void ApplyForCanvas(FrameworkElement control)
        {
            Canvas.SetLeft(control, X);
            Canvas.SetTop(control, Y);
            control.Width = Width;
            control.Height = Height;
        }

        public double Area
        {
            get
            {
                return Width * Height;
            }
        }

        public double MinX { get { return X; } }
        public double MinY { get { return Y; } }
        /// <summary>
        /// Example: X = 10 and Width = 30 give MidX = 25.
        /// </summary>
        public double MidX { get { return X + Width / 2.0; } }
        public double MidY { get { return Y + Height / 2.0; } }
        public double MaxX { get { return X + Width; } }
        public double MaxY { get { return Y + Height; } }
    }

    public class RCRange
    {
        public const int kCFNotFound = int.MaxValue;
        public int Location { get; set; }
        public int Length { get; set; }
        public RCRange(int location, int length)
        {
            this.Location = location;
            this.Length = length;
        }
        /// <summary>
        /// Trims the braces and splits on commas, so "{3, 5}" gives Location 3 and Length 5.
        /// Convert.ToInt32 accepts the space after the comma. Any other number of parts leaves both
        /// values at 0. Non-numeric parts throw.
        /// </summary>
        public RCRange(string rangeString)
        {
            rangeString = rangeString.Trim(new[] { '{' });
            rangeString = rangeString.Trim(new[] { '}' });
            string [] split = rangeString.Split(new[] { ',' });
            if(split.Count() == 2)
            {
                this.Location = Convert.ToInt32(split[0]);
                this.Length = Convert.ToInt32(split[1]);
            }
        }
        /// <summary>
        /// Produces the same "{3, 5}" form that the string constructor parses back.
        /// </summary>
        public override string ToString()
        {
            return "{" + this.Location + ", " + this.Length + "}";
        }
    }

    public class RCFormat
    {
        public string Name;
        public int Size;
        public bool IsUnderlined;
        public bool IsItalic;
        public bool IsBold;
        public List<RCRange> Ranges = new List<RCRange>();

        /// <summary>
        /// "ul" is read as an integer where any nonzero value means underlined. Bold and italic
        /// come from substrings of Name, so "Arial-BoldItalic" sets both.
        /// </summary>
        public RCFormat(dynamic dict)
        {
            this.Name = (string)dict["fn"];
            this.Size = (int)dict["fs"];
            this.IsUnderlined = Convert.ToBoolean((int)dict["ul"]);
            this.IsBold = this.Name.Contains("Bold");
            this.IsItalic = this.Name.Contains("Italic");

            JArray ranges = (JArray)dict["ranges"];
            // Each "ranges" entry is cast to a string in the "{location, length}" form.
            foreach (string rangeString in ranges)
            {
                RCRange range = new RCRange(rangeString);
                this.Ranges.Add(range);
            }
        }
    }

    public class RCChange
    {
        public RCChangeType changeType;
        public string contentChange;
        public RCRange range;
        public List<RCFormat> Formats;

        /// <summary>
        /// Matches a backslash, u or U, and exactly four hex digits.
        /// </summary>
        private static Regex _regex = new Regex(@"\\[uU](?<Value>[a-fA-F0-9]{4})", RegexOptions.Compiled);
        public string Decoder(string value)
        {
            string newString = value;
            try
            {
                newString = _regex.Replace(value, delegate(Match m)
                {
                    return ((char)int.Parse(m.Groups["Value"].Value, System.Globalization.NumberStyles.HexNumber)).ToString();
                });
                
            }
            catch (Exception) { }
            return newString;
        }

        public RCChange(RCChangeType changeType, RCRange range, string contentChange)
        {
            this.changeType = changeType;
            this.contentChange = contentChange;
            this.range = range;
            this.contentChange = Decoder(this.contentChange);
        }
        /// <summary>
        /// Every instance gets range {0, 0} and an empty Formats list. When the type is not 5,
        /// changeType keeps its default and contentChange stays null.
        /// </summary>
        public RCChange(string json)
        {
            this.range = new RCRange(0, 0);
            Formats = new List<RCFormat>();

            JObject o = JObject.Parse(json);
            if(o != null)
            {
                // -1 remains when "ct" is missing or not an integer, so such messages fall through
                // without content.
                int changeType = -1;
                try
                {
                    changeType = (int)o["ct"];
                }
                catch (Exception)
                {
                   SlingshotLog.WriteLine("Failed to create RCChange from json: "+json,  SlingshotLog.Level.Debug);
                }
                if(changeType == 5)
                {
                    this.changeType = RCChangeType.ChangeTypeCurrentDocument;
                    this.contentChange = (string)o["content"];
                    this.contentChange = Decoder(this.contentChange);
                    var formats = (JArray)o["formats"];
                    foreach (var format in formats)
                    {
                        var formatObj = new RCFormat(format);
                        Formats.Add(formatObj);
                    }
                }
            }
        }

        public override string ToString()
        {
            // The null-conditional keeps this from throwing when contentChange was never set.
            return "Change Type: " + this.changeType.ToString() + " Range: " + this.range.ToString() + " Content: " + this.contentChange + " Content Length: " + this.contentChange?.Length.ToString();
        }

    }
}
