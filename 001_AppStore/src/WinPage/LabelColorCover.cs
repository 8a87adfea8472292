/*
 * Converts an int login mode into the color or dialog height that a login view binds to. It picks
 * the theme by PubDef.CORLOR_SET: 0 picks StyleDefB and any other value picks StyleDefL.
 * ConvertBack throws, so bindings must be one-way.
 */
using AppStore.Themes;
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace AppStore.WinPage
{
    public class LabelColorCover : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // A non-int value or a non-string parameter returns Visibility.Collapsed rather than a
            // color, which the target property must tolerate.
            if (value == null || !(value is int) || !(parameter is string))
            {
                return Visibility.Collapsed;
            }

            // "PasswordLogin" takes the main color at mode 0 and "CodeLogin" at mode 1; other
            // modes get the tip color. For example, mode 1 gives the main color to CodeLogin and
            // the tip color to PasswordLogin.
            if (((string)parameter).Equals("PasswordLogin"))
            {

                if ((int)value == 0)
                {
                    return PubDef.CORLOR_SET == 0
                           ? AppStore.Themes.StyleDefB.CORLOR_MAIN
                           : AppStore.Themes.StyleDefL.CORLOR_MAIN;
                }
                else
                {
                    return PubDef.CORLOR_SET == 0
                          ? AppStore.Themes.StyleDefB.CORLOR_TIP_COLOR
                          : AppStore.Themes.StyleDefL.CORLOR_TIP_COLOR;
                }

            }

            else if (((string)parameter).Equals("CodeLogin"))
            {

                if ((int)value == 1)
                {
                    return PubDef.CORLOR_SET == 0
                           ? AppStore.Themes.StyleDefB.CORLOR_MAIN
                           : AppStore.Themes.StyleDefL.CORLOR_MAIN;
                }
                else
                {
                    return PubDef.CORLOR_SET == 0
                          ? AppStore.Themes.StyleDefB.CORLOR_TIP_COLOR
                          : AppStore.Themes.StyleDefL.CORLOR_TIP_COLOR;
                }

            }
            else if (((string)parameter).Equals("DialogHeight"))
            {
                // Mode 0 uses the password height and 1 the SMS height; anything else, including
                // negatives, gets the other height.
                if ((int)value == 0)
                {
                    return StyleDef.Dialog_Login_Password_Height;


                }
                else if ((int)value == 1)
                {

                    return StyleDef.Dialog_Login_Sms_Height;
                }
                else
                {

                    return StyleDef.Dialog_Login_Ohter_Height;
                }
            }
            else
            {
                // An unknown parameter always gets the main color.
                return PubDef.CORLOR_SET == 0
                         ? AppStore.Themes.StyleDefB.CORLOR_MAIN
                         : AppStore.Themes.StyleDefL.CORLOR_MAIN;
            }






        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
