using System;
using System.Globalization;

/// <summary>
/// Reads a number out of a decoded JSON value: a string (as KaboomBackup stores them), an integer
/// or a floating-point number. Null or anything that is not a number gives 0.
/// </summary>
public static class ReturnExtensions
{
    /// <summary>
    /// Negative values give 0 and values above UInt32.MaxValue give UInt32.MaxValue.
    /// </summary>
    public static uint ResultToUint(object i_Result)
    {
        long l_Value = ResultToLong(i_Result);

        if (l_Value < 0)
        {
            return 0;
        }
        if (l_Value > uint.MaxValue)
        {
            return uint.MaxValue;
        }
        return (uint)l_Value;
    }

    /// <summary>
    /// Values outside the Int32 range are clamped to it.
    /// </summary>
    public static int ResultToInt(this object i_Result)
    {
        long l_Value = ResultToLong(i_Result);

        if (l_Value < int.MinValue)
        {
            return int.MinValue;
        }
        if (l_Value > int.MaxValue)
        {
            return int.MaxValue;
        }
        return (int)l_Value;
    }

    private static long ResultToLong(object i_Result)
    {
        string l_Text = i_Result as string;
        if (l_Text != null)
        {
            long l_Integer;
            double l_Real;

            if (long.TryParse(l_Text.Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture, out l_Integer))
            {
                return l_Integer;
            }
            if (double.TryParse(l_Text.Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out l_Real))
            {
                i_Result = l_Real;
            }
            else
            {
                return 0;
            }
        }

        IConvertible l_Number = i_Result as IConvertible;
        if (l_Number == null || i_Result is bool || i_Result is char || i_Result is DateTime)
        {
            return 0;
        }

        try
        {
            return Convert.ToInt64(l_Number, CultureInfo.InvariantCulture);
        }
        catch (OverflowException)
        {
            // Out of range (or not a number at all, for NaN): saturate by sign.
            double l_Real = Convert.ToDouble(l_Number, CultureInfo.InvariantCulture);
            if (double.IsNaN(l_Real))
            {
                return 0;
            }
            return (l_Real < 0) ? long.MinValue : long.MaxValue;
        }
        catch (FormatException)
        {
            return 0;
        }
        catch (InvalidCastException)
        {
            return 0;
        }
    }
}
