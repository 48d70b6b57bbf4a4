using System;
using System.Collections.Generic;

namespace App
{
/// <summary>
/// Precomputed sine samples over [0, period], taken every step.
/// </summary>
class SineTable
{
    public List<double> Values;
    private double period;
    public SineTable(double step) : this(step, 2 * Math.PI) { }
    public SineTable(double step, double period){
        this.period = period;
        BuildTable(step);
    }
    public void BuildTable(double step)
    {
        int size = (int)Math.Ceiling(period / step);
        Values = new List<double>(size);
        // The loop includes period itself when it is reached exactly, so the table holds one more
        // sample than size suggests.
        for (double i = 0; i <= period; i += step)
        {
            Values.Add(Math.Sin(i));
        }

    }
    /// <summary>
    /// Input must be non-negative. Whole periods are taken off first, so an input of exactly
    /// period looks up the start of the table.
    /// </summary>
    public double Lookup(double number)
    {
        while (number >= period)
            number -= period;
        int position;
        if (number == 0)
            position = 0;
        else
            position = (int)((Values.Count * number) / (period));
        return Values[position];
    }
    public double LookupCosine(double number)
    {
        // Uses cos(x) = sin(x + pi/2), wrapped once.
        number = number + Math.PI / 2;
        if (number >= period)
            number -= period;
        return Lookup(number);
    }
}
}
