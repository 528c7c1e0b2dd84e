/*
 * Formats double and long values as text in one of four styles: general, number, currency or
 * percent. Each style maps to a .NET standard numeric format letter, and the maximum
 * fraction-digit count is appended to it as the precision. Formatting uses a NumberFormatInfo
 * fixed at construction: invariant for the parameterless constructor, the current culture for the
 * plain factories, or a supplied culture. The group separator for the style is also captured at
 * construction; when grouping is off, output is formatted with grouping and then every occurrence
 * of that separator is removed. The integer-digit and minimum fraction-digit settings are stored
 * and exposed, but the formatting methods do not read them.
 */
using System;
using System.Globalization;

public class IOConnectionSupportClass
{
    public IOConnectionSupportClass()
    {
    }

    public class TextNumberFormat
    {
        /// <summary>
        /// Stored as int in numberFormatType and cast back in the switch statements, so the four
        /// values must stay distinct.
        /// </summary>
        private enum formatTypes
        {
                General = 0,
                Number = 1,
                Currency = 2,
                Percent = 3
        };
	
        private System.Globalization.NumberFormatInfo numberFormat;
        private int numberFormatType;
        private bool groupingActivated;
        private System.String separator;
        private int maxIntDigits;
        private int minIntDigits;
        private int maxFractionDigits;
        private int minFractionDigits;

        public TextNumberFormat()
        {
            // A newly constructed NumberFormatInfo is culture-independent, so a default instance
            // formats the same whatever the thread's culture.
            numberFormat = new System.Globalization.NumberFormatInfo();
            numberFormatType = (int) formatTypes.General;
            groupingActivated = true;
            // Must follow the numberFormat assignment, because GetSeparator reads the separator
            // from it; General yields NumberGroupSeparator.
            separator = GetSeparator((int) formatTypes.General);
            // Starts at 127, the value of sbyte.MaxValue.
            maxIntDigits = sbyte.MaxValue;
            minIntDigits = 1;
            // Becomes the precision suffix, so a default instance formats with "n3".
            maxFractionDigits = 3;
            minFractionDigits = 0;
        }
	
        private TextNumberFormat(formatTypes theType, int digits)
        {
            // Captures the current culture's format data at creation, so later culture changes do
            // not affect this instance.
            numberFormat = System.Globalization.NumberFormatInfo.CurrentInfo;
            numberFormatType = (int) theType;
            groupingActivated = true;
            separator = GetSeparator((int) theType);
            maxIntDigits = sbyte.MaxValue;
            minIntDigits = 1;
            maxFractionDigits = 3;
            minFractionDigits = 0;
        }
	
        private TextNumberFormat(formatTypes theType, System.Globalization.CultureInfo cultureNumberFormat, int digits)
        {
            // A null culture throws NullReferenceException here.
            numberFormat = cultureNumberFormat.NumberFormat;
            numberFormatType = (int) theType;
            groupingActivated = true;
            separator = GetSeparator((int) theType);
            maxIntDigits = sbyte.MaxValue;
            minIntDigits = 1;
            maxFractionDigits = 3;
            minFractionDigits = 0;
        }
	
        public static TextNumberFormat getTextNumberInstance()
        {
            TextNumberFormat textNumberInstance = new TextNumberFormat(formatTypes.Number, 3);
            return textNumberInstance;
        }
	
        public static TextNumberFormat getTextNumberCurrencyInstance()
        {
            TextNumberFormat textNumberCurrencyInstance = new TextNumberFormat(formatTypes.Currency, 3);
            return textNumberCurrencyInstance;
        }
	
        public static TextNumberFormat getTextNumberPercentInstance()
        {
            TextNumberFormat textNumberPercentInstance = new TextNumberFormat(formatTypes.Percent, 3);
            return textNumberPercentInstance;
        }

        /// <summary>
        /// General falls through to the Number case; any other value keeps the single-space
        /// default.
        /// </summary>
        private System.String GetSeparator(int numberFormatType)
        {
            System.String newSeparator = " ";
            switch (numberFormatType)
            {
		
                case (int) formatTypes.Currency:
                    newSeparator = numberFormat.CurrencyGroupSeparator;
                    break;
		
                case (int) formatTypes.General:
				
                case (int) formatTypes.Number:
                    newSeparator = numberFormat.NumberGroupSeparator;
                    break;
		
                case (int) formatTypes.Percent:
                    newSeparator = numberFormat.PercentGroupSeparator;
                    break;
            }
            return newSeparator;
        }
	
        public static TextNumberFormat getTextNumberInstance(System.Globalization.CultureInfo culture)
        {
            TextNumberFormat textNumberInstance = new TextNumberFormat(formatTypes.Number, culture, 3);
            return textNumberInstance;
        }
	
        public static TextNumberFormat getTextNumberCurrencyInstance(System.Globalization.CultureInfo culture)
        {
            TextNumberFormat textNumberCurrencyInstance = new TextNumberFormat(formatTypes.Currency, culture, 3);
            return textNumberCurrencyInstance;
        }
	
        public static TextNumberFormat getTextNumberPercentInstance(System.Globalization.CultureInfo culture)
        {
            TextNumberFormat textNumberPercentInstance = new TextNumberFormat(formatTypes.Percent, culture, 3);
            return textNumberPercentInstance;
        }
	
        public static System.Globalization.CultureInfo[] GetAvailableCultures()
        {
            return System.Globalization.CultureInfo.GetCultures(CultureTypes.AllCultures);
        }

        /// <summary>
        /// MemberwiseClone is shallow, so the clone shares the same NumberFormatInfo object as the
        /// original.
        /// </summary>
        public System.Object Clone()
        {
            return this.MemberwiseClone();
        }
	
        public System.String FormatDouble(double number)
        {
            // Example with a default instance: 1234.5 formatted with "n3" gives "1,234.500"; with
            // GroupingUsed false the "," is stripped, giving "1234.500".
            return groupingActivated?number.ToString(GetCurrentFormatString() + maxFractionDigits, (System.IFormatProvider) numberFormat):number.ToString(GetCurrentFormatString() + maxFractionDigits, (System.IFormatProvider) numberFormat).Replace(separator, "");
        }
	
        public System.String FormatLong(long number)
        {
            // A long gets the same suffix, so 1234 becomes "1,234.000"; in percent style the "p"
            // specifier multiplies by 100.
            return groupingActivated?number.ToString(GetCurrentFormatString() + maxFractionDigits, (System.IFormatProvider) numberFormat):number.ToString(GetCurrentFormatString() + maxFractionDigits, (System.IFormatProvider) numberFormat).Replace(separator, "");
        }
	
        /// <summary>
        /// General and Number both give "n", and any unrecognised value also falls back to "n".
        /// </summary>
        private System.String GetCurrentFormatString()
        {
            System.String currentFormatString = "n";
            switch (numberFormatType)
            {
		
                case (int) formatTypes.Currency: 
                    currentFormatString = "c";
                    break;
		
                case (int) formatTypes.General: 
                    currentFormatString = "n";
                    break;

                case (int) formatTypes.Number: 
                    currentFormatString = "n";
                    break;
		
                case (int) formatTypes.Percent: 
                    currentFormatString = "p";
                    break;
            }
            return currentFormatString;
        }
	
        /// <summary>
        /// Equality is by reference only, so a clone or an instance with identical settings
        /// compares unequal.
        /// </summary>
        public override System.Boolean Equals(System.Object textNumberObject)
        {
            return System.Object.ReferenceEquals(this, textNumberObject);
        }
	
        /// <summary>
        /// Read on every format call, so a change affects the next FormatDouble or FormatLong
        /// result.
        /// </summary>
        public System.Boolean GroupingUsed
        {
            get
            {
                return groupingActivated;
            }
		
            set
            {
                groupingActivated = value;
            }
		
        }
        /// <summary>
        /// Stored without a range check; FormatDouble and FormatLong do not read it.
        /// </summary>
        public int MinIntDigits
        {
            get
            {
                return minIntDigits;
            }
		
            set
            {
                minIntDigits = value;
            }
		
        }
        public int MaxIntDigits
        {
            get
            {
                return maxIntDigits;
            }
		
            set
            {
                maxIntDigits = value;
            }
		
        }
        /// <summary>
        /// Stored without a range check; FormatDouble and FormatLong do not read it.
        /// </summary>
        public int MinFractionDigits
        {
            get
            {
                return minFractionDigits;
            }
		
            set
            {
                minFractionDigits = value;
            }
        }

        /// <summary>
        /// Appended to the format letter as precision, so setting 2 turns "c" into "c2"; no range
        /// check is done here.
        /// </summary>
        public int MaxFractionDigits
        {
            get
            {
                return maxFractionDigits;
            }
		
            set
            {
                maxFractionDigits = value;
            }
		
        }
    }
}
