/*
 * Runs the sign-up form: it collects name, email, country and password, checks them locally, then
 * queues a signup command and, when that succeeds, a login command, with this page as the callback
 * for both. The country comes only from a popup list whose selected entry puts its display name in
 * the country box's Text and its three-letter code in the box's Tag. The Tag code is what gets
 * submitted. While a command is pending, the main window animates and the entry controls are
 * disabled. The three callback methods then report the result, stop the animation and re-enable
 * the controls.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using SlingshotWPF.Code;
using SlingshotWPF.Code.Controller;
using ICommand = SlingshotWPF.Code.ICommand;

namespace SlingshotWPF
{
  /// <summary>
  /// Interaction logic for SignupPage.xaml
  /// </summary>
  public partial class SignupPage : UserControl, ICommandCallback
  {
    /// <summary>
    /// Holds the application's main window, used for animation, dialog ownership and page
    /// navigation; the field shares its name with its type, so the later (MainWindow) casts act on
    /// this field.
    /// </summary>
    private MainWindow MainWindow = null;

    public SignupPage()
    {
      InitializeComponent();
      // The cast throws if the application's main window is some other window type; the page
      // therefore expects to be hosted by MainWindow.
      MainWindow = (MainWindow)System.Windows.Application.Current.MainWindow;
    }

    private void SignupPage_Loaded(object sender, RoutedEventArgs e)
    {
      SlingshotLog.WriteLine("SignupPage_Loaded", SlingshotLog.Level.Information);
      // Only the inner text box is disabled, so the country can't be typed and can be set only
      // through the popup, while the outer control still gets the mouse-down that opens the list.
      CountryTextBox.TextBox.IsEnabled = false;
      InitializeCountryPopup();
      // The popup and its two mouse-catching grids start collapsed; the list itself is filled once
      // on load by the line above.
      ShowCountryPopup(false);
      FirstNameTextBox.TextBox.Focus();
    }

    /// <summary>
    /// Tab from the email box opens the country list instead of moving focus normally; only the key
    /// is checked, so Shift+Tab also opens it.
    /// </summary>
    private void EmailTextBox_PreviewKeyDown(object sender, KeyEventArgs e)
    {
      if (e.Key == Key.Tab)
      {
        ShowCountryPopup(true);
        // Marking the key handled stops WPF from moving focus, so ShowCountryPopup's own Focus
        // call on the list stays in effect.
        e.Handled = true;
      }
    }

    /// <summary>
    /// Clicking the catcher grid shown around the open list closes it and leaves the current
    /// selection and country box unchanged.
    /// </summary>
    private void CountryPopupMouseDownGrid_MouseDown(object sender, MouseButtonEventArgs e)
    {
      SlingshotLog.WriteLine("CountryPopupMouseDownGrid_MouseDown", SlingshotLog.Level.Information);
      ShowCountryPopup(false);
    }

    private void CountryTextBox_MouseDown(object sender, MouseButtonEventArgs e)
    {
      SlingshotLog.WriteLine("CountryTextBox_MouseDown", SlingshotLog.Level.Information);
      ShowCountryPopup(true);
    }

    /// <summary>
    /// Copies the chosen entry into the country box, closes the list and moves focus to the
    /// password box, which continues the keyboard order that began with Tab from email.
    /// </summary>
    private void CountryPopup_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
      SlingshotLog.WriteLine("CountryPopup_SelectionChanged", SlingshotLog.Level.Information);
      // An index of -1 means nothing is selected, so both Text and Tag are cleared and the later
      // required-field check fails for the country.
      if (CountryPopup.SelectedIndex == -1)
      {
        CountryTextBox.Text = null;
        CountryTextBox.Tag = null;
      }
      else
      {
        // Each item is a KeyValuePair<string, string> from InitializeCountryPopup; picking
        // "Canada" sets Text to "Canada" and Tag to "CAN".
        CountryTextBox.Text = ((KeyValuePair<string, string>)CountryPopup.SelectedItem).Value;
        CountryTextBox.Tag = ((KeyValuePair<string, string>)CountryPopup.SelectedItem).Key;
      }
      ShowCountryPopup(false);
      PasswordBox.PasswordBox.Focus();
    }

    private void CountryPopup_PreviewKeyDown(object sender, KeyEventArgs e)
    {
      if (e.Key == Key.Tab)
      {
        // Tab commits whatever entry is currently selected, even when the selection did not
        // change, by calling the selection handler directly; that handler never reads its
        // arguments, so passing nulls works.
        CountryPopup_SelectionChanged(null, null);
        e.Handled = true;
      }
    }

    private void PasswordConfirmBox_KeyDown(object sender, KeyEventArgs e)
    {
      SlingshotLog.WriteLine("PasswordConfirmBox_KeyDown", SlingshotLog.Level.Information);
      // Return in the confirm box submits the form exactly as a click on the sign-up button would.
      if (e.Key == Key.Return)
      {
        SignUpButton_Click(null, null);
      }
    }

    private void TermsAndConditions_Click(object sender, RoutedEventArgs e)
    {
      SlingshotLog.WriteLine("TermsAndConditions_Click", SlingshotLog.Level.Information);
      // Hands the terms address to Process.Start, which opens it in the system's default handler
      // rather than inside the application.
      System.Diagnostics.Process.Start("https://account.example/legal/terms");
    }

    /// <summary>
    /// Validates all six inputs and either shows the problems and re-enables the form, or starts
    /// the animation and queues a SignupCommand whose result arrives in the ICommandCallback
    /// methods below.
    /// </summary>
    private void SignUpButton_Click(object sender, RoutedEventArgs e)
    {
      SlingshotLog.WriteLine("SignUpButton_Click", SlingshotLog.Level.Information);
      // Controls are disabled before validation so a second click or Return can't submit again;
      // every path that ends here must call EnableControls(true) again, either directly or through
      // a callback.
      EnableControls(false);
      string firstName = FirstNameTextBox.Text.Trim();
      string lastName = LastNameTextBox.Text.Trim();
      string email = EmailTextBox.Text.Trim();
      // The country is the three-letter code from Tag, not the visible name, so it is null unless
      // an entry was picked from the list.
      string country = (string)CountryTextBox.Tag;
      // Passwords are trimmed like the other fields, so surrounding spaces are ignored: "abc " and
      // "abc" both become "abc" and count as matching.
      string password = PasswordBox.Password.Trim();
      string passwordConfirm = PasswordConfirmBox.Password.Trim();
      bool invalid = false;
      // All six checks run, so every empty field is flagged at once rather than only the first
      // one.
      if (string.IsNullOrEmpty(firstName)) { invalid = true; FirstNameTextBox.HasError = true; }
      if (string.IsNullOrEmpty(lastName)) { invalid = true; LastNameTextBox.HasError = true; }
      if (string.IsNullOrEmpty(email)) { invalid = true; EmailTextBox.HasError = true; }
      if (string.IsNullOrEmpty(country)) { invalid = true; CountryTextBox.HasError = true; }
      if (string.IsNullOrEmpty(password)) { invalid = true; PasswordBox.HasError = true; }
      if (string.IsNullOrEmpty(passwordConfirm)) { invalid = true; PasswordConfirmBox.HasError = true; }
      string errorString = null;
      // The match test runs only when no field is empty, and it uses an ordinal, case-sensitive
      // comparison, so "Abc" and "abc" are reported as a mismatch.
      if (!invalid && !string.Equals(password, passwordConfirm, StringComparison.Ordinal)) { invalid = true; errorString = "The passwords do not match."; PasswordBox.HasError = true; PasswordConfirmBox.HasError = true; }
      if (invalid)
      {
        // Empty fields are shown only through HasError on their controls; a dialog appears only
        // for the password mismatch, since that is the only case that sets errorString.
        if (!string.IsNullOrEmpty(errorString))
        {
          MessageWindow windowError = new MessageWindow(errorString);
          windowError.Owner = (MainWindow)this.MainWindow;
          windowError.ShowDialog();
        }
        EnableControls(true);
      }
      else
      {
        // On this path the controls stay disabled and the animation keeps running until one of the
        // callbacks below handles the signup result.
        MainWindow.StartAnimating();
        SignupCommand command = new SignupCommand(firstName, lastName, email, password, passwordConfirm, country);
        // Passing this page as callback routes the result to CommandDidFinishSuccessfully,
        // CommandDidFailWithError or CommandDidTimeout.
        CommandQueueController.get().AddCommandToQueueWithCallback(command, this);
      }
    }

    /// <summary>
    /// Builds the list behind the popup as code-to-name pairs: United States comes first and the
    /// rest follow in alphabetical order of name; the key is what gets submitted and the value is
    /// what is shown.
    /// </summary>
    private void InitializeCountryPopup()
    {
      List<KeyValuePair<string, string>> list = new List<KeyValuePair<string, string>>();
      list.Add(new KeyValuePair<string, string>("USA", "United States"));
      list.Add(new KeyValuePair<string, string>("AFG", "Afghanistan"));
      list.Add(new KeyValuePair<string, string>("ALB", "Albania"));
      list.Add(new KeyValuePair<string, string>("DZA", "Algeria"));
      list.Add(new KeyValuePair<string, string>("ASM", "American Samoa"));
      list.Add(new KeyValuePair<string, string>("AND", "Andorra"));
      list.Add(new KeyValuePair<string, string>("AGO", "Angola"));
      list.Add(new KeyValuePair<string, string>("AIA", "Anguilla"));
      list.Add(new KeyValuePair<string, string>("ATA", "Antarctica"));
      list.Add(new KeyValuePair<string, string>("ATG", "Antigua and Barbuda"));
      list.Add(new KeyValuePair<string, string>("ARG", "Argentina"));
      list.Add(new KeyValuePair<string, string>("ARM", "Armenia"));
      list.Add(new KeyValuePair<string, string>("ABW", "Aruba"));
      list.Add(new KeyValuePair<string, string>("AUS", "Australia"));
      list.Add(new KeyValuePair<string, string>("AUT", "Austria"));
      list.Add(new KeyValuePair<string, string>("AZE", "Azerbaijan"));
      list.Add(new KeyValuePair<string, string>("ALA", "Åland Islands"));
      list.Add(new KeyValuePair<string, string>("BHS", "Bahamas"));
      list.Add(new KeyValuePair<string, string>("BHR", "Bahrain"));
      list.Add(new KeyValuePair<string, string>("BGD", "Bangladesh"));
      list.Add(new KeyValuePair<string, string>("BRB", "Barbados"));
      list.Add(new KeyValuePair<string, string>("BLR", "Belarus"));
      list.Add(new KeyValuePair<string, string>("BEL", "Belgium"));
      list.Add(new KeyValuePair<string, string>("BLZ", "Belize"));
      list.Add(new KeyValuePair<string, string>("BEN", "Benin"));
      list.Add(new KeyValuePair<string, string>("BMU", "Bermuda"));
      list.Add(new KeyValuePair<string, string>("BTN", "Bhutan"));
      list.Add(new KeyValuePair<string, string>("BOL", "Bolivia, Plurinational State of"));
      list.Add(new KeyValuePair<string, string>("BES", "Bonaire, Sint Eustatius and Saba"));
      list.Add(new KeyValuePair<string, string>("BIH", "Bosnia and Herzegovina"));
      list.Add(new KeyValuePair<string, string>("BWA", "Botswana"));
      list.Add(new KeyValuePair<string, string>("BVT", "Bouvet Island"));
      list.Add(new KeyValuePair<string, string>("BRA", "Brazil"));
      list.Add(new KeyValuePair<string, string>("IOT", "British Indian Ocean Territory"));
      list.Add(new KeyValuePair<string, string>("BRN", "Brunei Darussalam"));
      list.Add(new KeyValuePair<string, string>("BGR", "Bulgaria"));
      list.Add(new KeyValuePair<string, string>("BFA", "Burkina Faso"));
      list.Add(new KeyValuePair<string, string>("BDI", "Burundi"));
      list.Add(new KeyValuePair<string, string>("KHM", "Cambodia"));
      list.Add(new KeyValuePair<string, string>("CMR", "Cameroon"));
      list.Add(new KeyValuePair<string, string>("CAN", "Canada"));
      list.Add(new KeyValuePair<string, string>("CPV", "Cape Verde"));
      list.Add(new KeyValuePair<string, string>("CYM", "Cayman Islands"));
      list.Add(new KeyValuePair<string, string>("CAF", "Central African Republic"));
      list.Add(new KeyValuePair<string, string>("TCD", "Chad"));
      list.Add(new KeyValuePair<string, string>("CHL", "Chile"));
      list.Add(new KeyValuePair<string, string>("CHN", "China"));
      list.Add(new KeyValuePair<string, string>("CXR", "Christmas Island"));
      list.Add(new KeyValuePair<string, string>("CCK", "Cocos (Keeling) Islands"));
      list.Add(new KeyValuePair<string, string>("COL", "Colombia"));
      list.Add(new KeyValuePair<string, string>("COM", "Comoros"));
      list.Add(new KeyValuePair<string, string>("COG", "Congo"));
      list.Add(new KeyValuePair<string, string>("COD", "Congo, the Democratic Republic of the"));
      list.Add(new KeyValuePair<string, string>("COK", "Cook Islands"));
      list.Add(new KeyValuePair<string, string>("CRI", "Costa Rica"));
      list.Add(new KeyValuePair<string, string>("CIV", "Côte d'Ivoire"));
      list.Add(new KeyValuePair<string, string>("HRV", "Croatia"));
      list.Add(new KeyValuePair<string, string>("CUB", "Cuba"));
      list.Add(new KeyValuePair<string, string>("CUW", "Curaçao"));
      list.Add(new KeyValuePair<string, string>("CYP", "Cyprus"));
      list.Add(new KeyValuePair<string, string>("CZE", "Czech Republic"));
      list.Add(new KeyValuePair<string, string>("DNK", "Denmark"));
      list.Add(new KeyValuePair<string, string>("DJI", "Djibouti"));
      list.Add(new KeyValuePair<string, string>("DMA", "Dominica"));
      list.Add(new KeyValuePair<string, string>("DOM", "Dominican Republic"));
      list.Add(new KeyValuePair<string, string>("ECU", "Ecuador"));
      list.Add(new KeyValuePair<string, string>("EGY", "Egypt"));
      list.Add(new KeyValuePair<string, string>("SLV", "El Salvador"));
      list.Add(new KeyValuePair<string, string>("GNQ", "Equatorial Guinea"));
      list.Add(new KeyValuePair<string, string>("ERI", "Eritrea"));
      list.Add(new KeyValuePair<string, string>("EST", "Estonia"));
      list.Add(new KeyValuePair<string, string>("ETH", "Ethiopia"));
      list.Add(new KeyValuePair<string, string>("FLK", "Falkland Islands (Malvinas)"));
      list.Add(new KeyValuePair<string, string>("FRO", "Faroe Islands"));
      list.Add(new KeyValuePair<string, string>("FJI", "Fiji"));
      list.Add(new KeyValuePair<string, string>("FIN", "Finland"));
      list.Add(new KeyValuePair<string, string>("FRA", "France"));
      list.Add(new KeyValuePair<string, string>("GUF", "French Guiana"));
      list.Add(new KeyValuePair<string, string>("PYF", "French Polynesia"));
      list.Add(new KeyValuePair<string, string>("ATF", "French Southern Territories"));
      list.Add(new KeyValuePair<string, string>("GAB", "Gabon"));
      list.Add(new KeyValuePair<string, string>("GMB", "Gambia"));
      list.Add(new KeyValuePair<string, string>("GEO", "Georgia"));
      list.Add(new KeyValuePair<string, string>("DEU", "Germany"));
      list.Add(new KeyValuePair<string, string>("GHA", "Ghana"));
      list.Add(new KeyValuePair<string, string>("GIB", "Gibraltar"));
      list.Add(new KeyValuePair<string, string>("GRC", "Greece"));
      list.Add(new KeyValuePair<string, string>("GRL", "Greenland"));
      list.Add(new KeyValuePair<string, string>("GRD", "Grenada"));
      list.Add(new KeyValuePair<string, string>("GLP", "Guadeloupe"));
      list.Add(new KeyValuePair<string, string>("GUM", "Guam"));
      list.Add(new KeyValuePair<string, string>("GTM", "Guatemala"));
      list.Add(new KeyValuePair<string, string>("GGY", "Guernsey"));
      list.Add(new KeyValuePair<string, string>("GIN", "Guinea"));
      list.Add(new KeyValuePair<string, string>("GNB", "Guinea-Bissau"));
      list.Add(new KeyValuePair<string, string>("GUY", "Guyana"));
      list.Add(new KeyValuePair<string, string>("HTI", "Haiti"));
      list.Add(new KeyValuePair<string, string>("HMD", "Heard Island and McDonald Islands"));
      list.Add(new KeyValuePair<string, string>("VAT", "Holy See (Vatican City State)"));
      list.Add(new KeyValuePair<string, string>("HND", "Honduras"));
      list.Add(new KeyValuePair<string, string>("HKG", "Hong Kong"));
      list.Add(new KeyValuePair<string, string>("HUN", "Hungary"));
      list.Add(new KeyValuePair<string, string>("ISL", "Iceland"));
      list.Add(new KeyValuePair<string, string>("IND", "India"));
      list.Add(new KeyValuePair<string, string>("IDN", "Indonesia"));
      list.Add(new KeyValuePair<string, string>("IRN", "Iran, Islamic Republic of"));
      list.Add(new KeyValuePair<string, string>("IRQ", "Iraq"));
      list.Add(new KeyValuePair<string, string>("IRL", "Ireland"));
      list.Add(new KeyValuePair<string, string>("IMN", "Isle of Man"));
      list.Add(new KeyValuePair<string, string>("ISR", "Israel"));
      list.Add(new KeyValuePair<string, string>("ITA", "Italy"));
      list.Add(new KeyValuePair<string, string>("JAM", "Jamaica"));
      list.Add(new KeyValuePair<string, string>("JPN", "Japan"));
      list.Add(new KeyValuePair<string, string>("JEY", "Jersey"));
      list.Add(new KeyValuePair<string, string>("JOR", "Jordan"));
      list.Add(new KeyValuePair<string, string>("KAZ", "Kazakhstan"));
      list.Add(new KeyValuePair<string, string>("KEN", "Kenya"));
      list.Add(new KeyValuePair<string, string>("KIR", "Kiribati"));
      list.Add(new KeyValuePair<string, string>("PRK", "Korea, Democratic People's Republic of"));
      list.Add(new KeyValuePair<string, string>("KOR", "Korea, Republic of"));
      list.Add(new KeyValuePair<string, string>("KWT", "Kuwait"));
      list.Add(new KeyValuePair<string, string>("KGZ", "Kyrgyzstan"));
      list.Add(new KeyValuePair<string, string>("LAO", "Lao People's Democratic Republic"));
      list.Add(new KeyValuePair<string, string>("LVA", "Latvia"));
      list.Add(new KeyValuePair<string, string>("LBN", "Lebanon"));
      list.Add(new KeyValuePair<string, string>("LSO", "Lesotho"));
      list.Add(new KeyValuePair<string, string>("LBR", "Liberia"));
      list.Add(new KeyValuePair<string, string>("LBY", "Libya"));
      list.Add(new KeyValuePair<string, string>("LIE", "Liechtenstein"));
      list.Add(new KeyValuePair<string, string>("LTU", "Lithuania"));
      list.Add(new KeyValuePair<string, string>("LUX", "Luxembourg"));
      list.Add(new KeyValuePair<string, string>("MAC", "Macao"));
      list.Add(new KeyValuePair<string, string>("MKD", "Macedonia, the former Yugoslav Republic of"));
      list.Add(new KeyValuePair<string, string>("MDG", "Madagascar"));
      list.Add(new KeyValuePair<string, string>("MWI", "Malawi"));
      list.Add(new KeyValuePair<string, string>("MYS", "Malaysia"));
      list.Add(new KeyValuePair<string, string>("MDV", "Maldives"));
      list.Add(new KeyValuePair<string, string>("MLI", "Mali"));
      list.Add(new KeyValuePair<string, string>("MLT", "Malta"));
      list.Add(new KeyValuePair<string, string>("MHL", "Marshall Islands"));
      list.Add(new KeyValuePair<string, string>("MTQ", "Martinique"));
      list.Add(new KeyValuePair<string, string>("MRT", "Mauritania"));
      list.Add(new KeyValuePair<string, string>("MUS", "Mauritius"));
      list.Add(new KeyValuePair<string, string>("MYT", "Mayotte"));
      list.Add(new KeyValuePair<string, string>("MEX", "Mexico"));
      list.Add(new KeyValuePair<string, string>("FSM", "Micronesia, Federated States of"));
      list.Add(new KeyValuePair<string, string>("MDA", "Moldova, Republic of"));
      list.Add(new KeyValuePair<string, string>("MCO", "Monaco"));
      list.Add(new KeyValuePair<string, string>("MNG", "Mongolia"));
      list.Add(new KeyValuePair<string, string>("MNE", "Montenegro"));
      list.Add(new KeyValuePair<string, string>("MSR", "Montserrat"));
      list.Add(new KeyValuePair<string, string>("MAR", "Morocco"));
      list.Add(new KeyValuePair<string, string>("MOZ", "Mozambique"));
      list.Add(new KeyValuePair<string, string>("MMR", "Myanmar"));
      list.Add(new KeyValuePair<string, string>("NAM", "Namibia"));
      list.Add(new KeyValuePair<string, string>("NRU", "Nauru"));
      list.Add(new KeyValuePair<string, string>("NPL", "Nepal"));
      list.Add(new KeyValuePair<string, string>("NLD", "Netherlands"));
      list.Add(new KeyValuePair<string, string>("NCL", "New Caledonia"));
      list.Add(new KeyValuePair<string, string>("NZL", "New Zealand"));
      list.Add(new KeyValuePair<string, string>("NIC", "Nicaragua"));
      list.Add(new KeyValuePair<string, string>("NER", "Niger"));
      list.Add(new KeyValuePair<string, string>("NGA", "Nigeria"));
      list.Add(new KeyValuePair<string, string>("NIU", "Niue"));
      list.Add(new KeyValuePair<string, string>("NFK", "Norfolk Island"));
      list.Add(new KeyValuePair<string, string>("MNP", "Northern Mariana Islands"));
      list.Add(new KeyValuePair<string, string>("NOR", "Norway"));
      list.Add(new KeyValuePair<string, string>("OMN", "Oman"));
      list.Add(new KeyValuePair<string, string>("PAK", "Pakistan"));
      list.Add(new KeyValuePair<string, string>("PLW", "Palau"));
      list.Add(new KeyValuePair<string, string>("PSE", "Palestine, State of"));
      list.Add(new KeyValuePair<string, string>("PAN", "Panama"));
      list.Add(new KeyValuePair<string, string>("PNG", "Papua New Guinea"));
      list.Add(new KeyValuePair<string, string>("PRY", "Paraguay"));
      list.Add(new KeyValuePair<string, string>("PER", "Peru"));
      list.Add(new KeyValuePair<string, string>("PHL", "Philippines"));
      list.Add(new KeyValuePair<string, string>("PCN", "Pitcairn"));
      list.Add(new KeyValuePair<string, string>("POL", "Poland"));
      list.Add(new KeyValuePair<string, string>("PRT", "Portugal"));
      list.Add(new KeyValuePair<string, string>("PRI", "Puerto Rico"));
      list.Add(new KeyValuePair<string, string>("QAT", "Qatar"));
      list.Add(new KeyValuePair<string, string>("REU", "Réunion"));
      list.Add(new KeyValuePair<string, string>("ROU", "Romania"));
      list.Add(new KeyValuePair<string, string>("RUS", "Russian Federation"));
      list.Add(new KeyValuePair<string, string>("RWA", "Rwanda"));
      list.Add(new KeyValuePair<string, string>("BLM", "Saint Barthélemy"));
      list.Add(new KeyValuePair<string, string>("SHN", "Saint Helena, Ascension and Tristan da Cunha"));
      list.Add(new KeyValuePair<string, string>("KNA", "Saint Kitts and Nevis"));
      list.Add(new KeyValuePair<string, string>("LCA", "Saint Lucia"));
      list.Add(new KeyValuePair<string, string>("MAF", "Saint Martin (French part)"));
      list.Add(new KeyValuePair<string, string>("SPM", "Saint Pierre and Miquelon"));
      list.Add(new KeyValuePair<string, string>("VCT", "Saint Vincent and the Grenadines"));
      list.Add(new KeyValuePair<string, string>("WSM", "Samoa"));
      list.Add(new KeyValuePair<string, string>("SMR", "San Marino"));
      list.Add(new KeyValuePair<string, string>("STP", "Sao Tome and Principe"));
      list.Add(new KeyValuePair<string, string>("SAU", "Saudi Arabia"));
      list.Add(new KeyValuePair<string, string>("SEN", "Senegal"));
      list.Add(new KeyValuePair<string, string>("SRB", "Serbia"));
      list.Add(new KeyValuePair<string, string>("SYC", "Seychelles"));
      list.Add(new KeyValuePair<string, string>("SLE", "Sierra Leone"));
      list.Add(new KeyValuePair<string, string>("SGP", "Singapore"));
      list.Add(new KeyValuePair<string, string>("SXM", "Sint Maarten (Dutch part)"));
      list.Add(new KeyValuePair<string, string>("SVK", "Slovakia"));
      list.Add(new KeyValuePair<string, string>("SVN", "Slovenia"));
      list.Add(new KeyValuePair<string, string>("SLB", "Solomon Islands"));
      list.Add(new KeyValuePair<string, string>("SOM", "Somalia"));
      list.Add(new KeyValuePair<string, string>("ZAF", "South Africa"));
      list.Add(new KeyValuePair<string, string>("SGS", "South Georgia and the South Sandwich Islands"));
      list.Add(new KeyValuePair<string, string>("SSD", "South Sudan"));
      list.Add(new KeyValuePair<string, string>("ESP", "Spain"));
      list.Add(new KeyValuePair<string, string>("LKA", "Sri Lanka"));
      list.Add(new KeyValuePair<string, string>("SDN", "Sudan"));
      list.Add(new KeyValuePair<string, string>("SUR", "Suriname"));
      list.Add(new KeyValuePair<string, string>("SJM", "Svalbard and Jan Mayen"));
      list.Add(new KeyValuePair<string, string>("SWZ", "Swaziland"));
      list.Add(new KeyValuePair<string, string>("SWE", "Sweden"));
      list.Add(new KeyValuePair<string, string>("CHE", "Switzerland"));
      list.Add(new KeyValuePair<string, string>("SYR", "Syrian Arab Republic"));
      list.Add(new KeyValuePair<string, string>("TWN", "Taiwan, Province of China"));
      list.Add(new KeyValuePair<string, string>("TJK", "Tajikistan"));
      list.Add(new KeyValuePair<string, string>("TZA", "Tanzania, United Republic of"));
      list.Add(new KeyValuePair<string, string>("THA", "Thailand"));
      list.Add(new KeyValuePair<string, string>("TLS", "Timor-Leste"));
      list.Add(new KeyValuePair<string, string>("TGO", "Togo"));
      list.Add(new KeyValuePair<string, string>("TKL", "Tokelau"));
      list.Add(new KeyValuePair<string, string>("TON", "Tonga"));
      list.Add(new KeyValuePair<string, string>("TTO", "Trinidad and Tobago"));
      list.Add(new KeyValuePair<string, string>("TUN", "Tunisia"));
      list.Add(new KeyValuePair<string, string>("TUR", "Turkey"));
      list.Add(new KeyValuePair<string, string>("TKM", "Turkmenistan"));
      list.Add(new KeyValuePair<string, string>("TCA", "Turks and Caicos Islands"));
      list.Add(new KeyValuePair<string, string>("TUV", "Tuvalu"));
      list.Add(new KeyValuePair<string, string>("UGA", "Uganda"));
      list.Add(new KeyValuePair<string, string>("UKR", "Ukraine"));
      list.Add(new KeyValuePair<string, string>("ARE", "United Arab Emirates"));
      list.Add(new KeyValuePair<string, string>("GBR", "United Kingdom"));
      list.Add(new KeyValuePair<string, string>("UMI", "United States Minor Outlying Islands"));
      list.Add(new KeyValuePair<string, string>("URY", "Uruguay"));
      list.Add(new KeyValuePair<string, string>("UZB", "Uzbekistan"));
      list.Add(new KeyValuePair<string, string>("VUT", "Vanuatu"));
      list.Add(new KeyValuePair<string, string>("VEN", "Venezuela, Bolivarian Republic of"));
      list.Add(new KeyValuePair<string, string>("VNM", "Viet Nam"));
      list.Add(new KeyValuePair<string, string>("VGB", "Virgin Islands, British"));
      list.Add(new KeyValuePair<string, string>("VIR", "Virgin Islands, U.S."));
      list.Add(new KeyValuePair<string, string>("WLF", "Wallis and Futuna"));
      list.Add(new KeyValuePair<string, string>("ESH", "Western Sahara"));
      list.Add(new KeyValuePair<string, string>("YEM", "Yemen"));
      list.Add(new KeyValuePair<string, string>("ZMB", "Zambia"));
      list.Add(new KeyValuePair<string, string>("ZWE", "Zimbabwe"));
      
      // The selection handler casts SelectedItem back to KeyValuePair<string, string>, so the item
      // type set here must stay the same.
      CountryPopup.ItemsSource = list;
    }

    /// <summary>
    /// Shows or hides the list together with both mouse-catching grids, so a click outside an open
    /// list lands on a grid and closes it.
    /// </summary>
    private void ShowCountryPopup(bool show)
    {
      if (show)
      {
        CountryPopupMouseDownGrid1.Visibility = Visibility.Visible;
        CountryPopupMouseDownGrid2.Visibility = Visibility.Visible;
        CountryPopup.Visibility = Visibility.Visible;
        // When reopening, the previous choice is scrolled into view so it is visible in the long
        // list.
        if (CountryPopup.SelectedItem != null)
          CountryPopup.ScrollIntoView(CountryPopup.SelectedItem);
        // Focusing the list makes its PreviewKeyDown handler receive Tab, which commits the
        // selection.
        CountryPopup.Focus();
      }
      else
      {
        // Collapsed, not Hidden, so the closed list and grids take up no layout space and can't
        // receive clicks.
        CountryPopupMouseDownGrid1.Visibility = Visibility.Collapsed;
        CountryPopupMouseDownGrid2.Visibility = Visibility.Collapsed;
        CountryPopup.Visibility = Visibility.Collapsed;
      }
    }

    /// <summary>
    /// Switches the entry controls on or off together; the country box isn't switched here, but the
    /// list is always closed, so it can't stay open while the form is busy.
    /// </summary>
    private void EnableControls(bool enable)
    {
      SignUpButton.IsEnabled = enable;
      FirstNameTextBox.IsEnabled = enable;
      LastNameTextBox.IsEnabled = enable;
      EmailTextBox.IsEnabled = enable;
      ShowCountryPopup(false);
      PasswordBox.IsEnabled = enable;
      PasswordConfirmBox.IsEnabled = enable;
    }

    /// <summary>
    /// Resets every field after a finished command; clearing Tag as well as Text means a stale
    /// country code can't be submitted with the next form.
    /// </summary>
    private void ClearEntryFields()
    {
      FirstNameTextBox.Text = null;
      LastNameTextBox.Text = null;
      EmailTextBox.Text = null;
      CountryTextBox.Text = null;
      CountryTextBox.Tag = null;
      PasswordBox.Text = null;
      PasswordConfirmBox.Text = null;
    }

    /// <summary>
    /// Shared ending for the failure and timeout paths, which both stop the animation started when
    /// the form was submitted and give back the form.
    /// </summary>
    private void StopAnimatingAndEnableControls()
    {
      MainWindow.StopAnimating();
      EnableControls(true);
    }

    #region ICommandCallback Members

    /// <summary>
    /// Handles both steps of the flow: a finished signup queues a login with the values held by
    /// CookieHolder, and a finished login stores the user and moves to the start page.
    /// </summary>
    public void CommandDidFinishSuccessfully(ICommand command, object responseContext)
    {
      if (command is SignupCommand) // signup succeeded
      {
        // Reusing this page as callback brings the login result back into this method or into the
        // failure and timeout methods.
        LoginCommand loginCommand = new LoginCommand(CookieHolder.Email, CookieHolder.Password); // login command will either succeed or fail
        CommandQueueController.get().AddCommandToQueueWithCallback(loginCommand, this);
        // The animation isn't stopped in this branch because the login is still pending; the
        // shared lines at the end of the method then re-enable and clear the form while that login
        // is queued.
        FirstNameTextBox.Text = "";
        LastNameTextBox.Text = "";
        EmailTextBox.Text = "";
        CountryTextBox.Text = "";
        PasswordBox.Password = "";
        PasswordConfirmBox.Password = "";
      }
      else if (command is LoginCommand) // login succeeded
      {
        MainWindow.StopAnimating();
        // The activation notice is modal, so the user, menu and page updates below run only after
        // it is closed.
        MessageWindow windowAccountActivate = new MessageWindow("Your account has been created!  Please activate your account by clicking the link in the email you will receive shortly.  After activating your account you will be able to create sessions.");
        windowAccountActivate.Owner = (MainWindow)this.MainWindow;
        windowAccountActivate.ShowDialog();
        // The login's response context is cast to RCUser, so the login command must return that
        // type; any other type throws here.
        MainWindow.User = (RCUser)responseContext;
        MainWindow.RefreshUserUI();
        MainWindow.RefreshSlingshotMenu();
        MainWindow.ShowStartPage();
      }
      // Runs after either branch, and also for any other command type, which is simply given back
      // the form.
      EnableControls(true);
      ClearEntryFields();
    }

    public void CommandDidFailWithError(ICommand command, string errorMessage, string errorType, object data)
    {
      // A missing message is replaced by a generic retry text so the dialog never shows only a
      // bare prefix.
      if (string.IsNullOrEmpty(errorMessage))
        errorMessage = "An error occurred processing your request.  Please try again.";
      // after a sign-up, only the login has failed: the account exists and waits for its activation
      string failure = command is LoginCommand ? "Your account has been created!  Please activate your account by clicking the link in the email you will receive shortly.  Unable to log in: " : "Unable to complete signup: ";
      // The dialog is modal, so the animation stops and the controls return only after it is
      // dismissed.
      MessageWindow windowError = new MessageWindow(failure + errorMessage);
      windowError.Owner = (MainWindow)this.MainWindow;
      windowError.ShowDialog();
      StopAnimatingAndEnableControls();
    }

    public void CommandDidTimeout(ICommand command)
    {
      // Signup and login timeouts get the same text, so a timed-out login doesn't say whether the
      // account was created.
      MessageWindow windowError = new MessageWindow("Request timed out.  Please try again.");
      windowError.Owner = (MainWindow)this.MainWindow;
      windowError.ShowDialog();
      StopAnimatingAndEnableControls();
    }

    #endregion

  }
}
