/*
 * Turns a document type into a short Polish label for display, abbreviating the reports, the
 * non-fiscal printout and the cancelled receipt. The value is cast to TypDokumentu, so it must be
 * of that enum type; conversion back is not supported.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace ObveNor
{
    [ValueConversion(typeof(TypDokumentu), typeof(string))]
    public class TypDokumentuToTextConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            switch ((TypDokumentu)value)
            {
                case TypDokumentu.Paragon:
                    return "Paragon";
                case TypDokumentu.Faktura:
                    return "Faktura";
                case TypDokumentu.Zdarzenie:
                    return "Zdarzenie";
                case TypDokumentu.RaportDobowy:
                    return "Raport dob.";
                case TypDokumentu.RaportFiskalizacji:
                    return "Raport fisk.";
                case TypDokumentu.WydrukNiefiskalny:
                    return "Wydr.niefisk.";
                case TypDokumentu.ParagonAnulowany:
                    return "Parag.anul.";
                case TypDokumentu.FakturaAnulowana:
                    return "Faktura anul.";
                // Any other value is returned unchanged, so the binding shows the enum value's
                // default text.
                default:
                    return value;
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
