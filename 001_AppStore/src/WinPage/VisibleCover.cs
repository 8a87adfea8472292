/*
 * Maps an int page index, used here with values 0 to 3, to the Visibility of the login view part
 * named by the string parameter. Values 0 and 1 show the phone input and app-related parts; 2 and
 * 3 show the other inputs, each with its own title. Bad input gives Collapsed, and an unknown
 * parameter gives Visible. ConvertBack throws.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace AppStore.WinPage
{
    public class VisibleCover : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null || !(value is int) || !(parameter is string))
            {
                return Visibility.Collapsed;
            }

            if (((string)parameter).Equals("PasswordLogin"))
            {
                // "CodeLogin" is the complement of "PasswordLogin": it shows for every value
                // except 0, including 2 and 3.
                return (int)value == 0 ? Visibility.Visible : Visibility.Collapsed;
            }
            else if (((string)parameter).Equals("CodeLogin"))
            {
                return (int)value == 0 ? Visibility.Collapsed : Visibility.Visible;
            }

            else if (((string)parameter).Equals("dorsalinTitle"))
            {
                return (int)value == 2 ? Visibility.Visible : Visibility.Collapsed;
            }
            else if (((string)parameter).Equals("briveriaTitle"))
            {
                return (int)value == 3 ? Visibility.Visible : Visibility.Collapsed;
            }
            else if (((string)parameter).Equals("otherLoginTitle"))
            {
                // Unlike the other branches, this one returns text, not Visibility: a label for 2
                // or 3 and "" otherwise, so it must bind to a text property.
                if ((int)value == 2)
                {
                    return "adol智能的";
                }
                else if ((int)value == 3)
                {
                    return "官方商城的";
                }
                else
                {
                    return "";
                }
            }
            else if (((string)parameter).Equals("appTitle"))
            {
                // "appTitle", "mobileInput" and "strieBtn" share this 0-or-1 rule; "otherInput"
                // and "appBtn" share the 2-or-3 rule.
                return (int)value == 0 || (int)value == 1 ? Visibility.Visible : Visibility.Collapsed;
            }
            else if (((string)parameter).Equals("aiPrihide"))
            {
                // "aiPrihide" shows only at 0 and "aiPriShow" only at 1, so at 2 or 3 both are
                // collapsed.
                return (int)value == 0 ? Visibility.Visible : Visibility.Collapsed;
            }
            else if (((string)parameter).Equals("aiPriShow"))
            {
                return (int)value == 1 ? Visibility.Visible : Visibility.Collapsed;
            }
            else if (((string)parameter).Equals("mobileInput"))
            {
                return (int)value == 0 || (int)value == 1 ? Visibility.Visible : Visibility.Collapsed;
            }
            else if (((string)parameter).Equals("otherInput"))
            {
                return (int)value == 2 || (int)value == 3 ? Visibility.Visible : Visibility.Collapsed;
            }
            else if (((string)parameter).Equals("dorsalinBtn"))
            {
                // Each of these buttons hides only on its own page: dorsalinBtn at 2, briveriaBtn at
                // 3.
                return (int)value == 2 ? Visibility.Collapsed : Visibility.Visible;
            }
            else if (((string)parameter).Equals("briveriaBtn"))
            {
                return (int)value == 3 ? Visibility.Collapsed : Visibility.Visible;
            }
            else if (((string)parameter).Equals("appBtn"))
            {
                return (int)value == 2 || (int)value == 3 ? Visibility.Visible : Visibility.Collapsed;
            }
            else if (((string)parameter).Equals("strieBtn"))
            {
                return (int)value == 0 || (int)value == 1 ? Visibility.Visible : Visibility.Collapsed;
            }
            else
            {
                // Equals is case-sensitive, so a parameter with different casing lands here and is
                // Visible.
                return Visibility.Visible;
            }


        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
