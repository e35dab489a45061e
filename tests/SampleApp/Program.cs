using System;
using System.Collections.Generic;
using System.Threading;

namespace Sample
{
    /// <summary>
    /// Test program for netperf: its methods call each other, one of them in a generic class and generic itself;
    /// one catches an exception and goes on after its handler and through a foreach.
    /// </summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            int total = Sum(3);
            var box = new Box<string>("netperf");
            Console.WriteLine("sum " + total + ", " + box.Describe(2));
            return Count(new List<int> { 1, 2, 3 });
        }

        private static int Count(List<int> values)
        {
            int count;
            try
            {
                count = values[values.Count];
            }
            catch (ArgumentOutOfRangeException)
            {
                count = 1;
            }
            count += 2;
            foreach (var value in values)
            {
                count += value;
            }
            return count;
        }

        private static int Sum(int count)
        {
            int total = 0;
            for (int i = 1; i <= count; i++)
            {
                total += Square(i);
            }
            return total;
        }

        private static int Square(int value)
        {
            Thread.Sleep(20);
            return value * value;
        }
    }

    public class Box<T>
    {
        private readonly T _value;

        public Box(T value)
        {
            _value = value;
        }

        public string Describe<TCount>(TCount count)
        {
            return _value + " x" + count;
        }
    }
}
