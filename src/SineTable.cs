using System;
using System.Collections.Generic;

namespace App
{
/// <summary>
/// Precomputed sine samples over [0, amount], taken every intervals step.
/// </summary>
class SineTable
{
    public List<double> Values;
    private double amount;
    public SineTable(double intervals) : this(intervals, 2 * Math.PI) { }
    public SineTable(double intervals, double _amount){
        amount = _amount;
        BuildTable(intervals);
    }
    public void BuildTable(double intervals)
    {
        int size = (int)Math.Ceiling(amount / intervals);
        Values = new List<double>(size);
        // The loop includes amount itself when it is reached exactly, so the table holds one more
        // sample than size suggests.
        for (double i = 0; i <= amount; i += intervals)
        {
            Values.Add(Math.Sin(i));
        }

    }
    /// <summary>
    /// Input must be non-negative. Whole periods are taken off first, so an input of exactly
    /// amount looks up the start of the table.
    /// </summary>
    public double Lookup(double number)
    {
        while (number >= amount)
            number -= amount;
        int position;
        if (number == 0)
            position = 0;
        else
            position = (int)((Values.Count * number) / (amount));
        return Values[position];
    }
    public double LookupCosine(double number)
    {
        // Uses cos(x) = sin(x + pi/2), wrapped once.
        number = number + Math.PI / 2;
        if (number >= amount)
            number -= amount;
        return Lookup(number);
    }
}
}
