/*
 * Math functions for a host that passes each call a shared List<object> as both argument list and
 * result slot. Each method reads its inputs by unboxing entries to float, which throws unless they
 * are boxed floats, then clears the list and appends one float result. E, PI and random take no
 * inputs and append without clearing. The double results of System.Math are narrowed to float
 * before being added.
 */
using System;
using System.Collections.Generic;

namespace Twiggery.Plugin.Math {
    public class Math {
        public static void E(List<object> args) {
            // The double literal is narrowed to float, so only about seven significant digits
            // survive.
            var E = (float)2.71828182845904523536;
            args.Add(E);
        }

        public static void PI(List<object> args) {
            var PI = (float)System.Math.PI;

            args.Add(PI);
        }

        public static void sqrt(List<object> args) {
            var n = (float)args[0];
            // Clearing after the reads and before the add leaves the result as the list's only
            // entry; a negative input yields NaN.
            args.Clear();

            var sqrt = (float)System.Math.Sqrt(n);

            args.Add(sqrt);
        }

        public static void sqr(List<object> args) {
            var n = (float)args[0];
            args.Clear();

            // Float multiplication overflows to Infinity once the magnitude passes about 1.8e19.
            var sqr = n * n;

            args.Add(sqr);
        }

        public static void log(List<object> args) {
            // The base comes first and the value second, so [2, 8] gives log base 2 of 8 = 3.
            var bse = (float)args[0];
            var n = (float)args[1];
            args.Clear();

            var log = (float)System.Math.Log(n, bse);

            args.Add(log);
        }

        public static void log10(List<object> args) {
            var n = (float)args[0];
            args.Clear();

            var log10 = (float)System.Math.Log10(n);

            args.Add(log10);
        }

        public static void max(List<object> args) {
            var n1 = (float)args[0];
            var n2 = (float)args[1];
            args.Clear();

            // Both operands are read before the list is cleared, so their order here only changes
            // the result in NaN cases.
            var max = System.Math.Max(n2, n1);

            args.Add(max);
        }

        public static void min(List<object> args) {
            var n1 = (float)args[0];
            var n2 = (float)args[1];
            args.Clear();

            var min = System.Math.Min(n2, n1);

            args.Add(min);
        }

        public static void sign(List<object> args) {
            var n = (float)args[0];
            args.Clear();

            // Sign returns an int of -1, 0 or 1, cast to float, and throws ArithmeticException for
            // NaN.
            var sign = (float)System.Math.Sign(n);

            args.Add(sign);
        }

        public static void truncate(List<object> args) {
            var n = (float)args[0];
            args.Clear();

            // Truncate rounds toward zero, so -2.7 gives -2, while floor gives -3 and ceil gives
            // -2.
            var truncate = (float)System.Math.Truncate(n);

            args.Add(truncate);
        }

        public static void pow(List<object> args) {
            // The exponent is first and the base second, so [2, 3] computes 3 squared = 9.
            var pw = (float)args[0];
            var n = (float)args[1];
            args.Clear();

            var pow = (float)System.Math.Pow(n, pw);

            args.Add(pow);
        }

        public static void random(List<object> args) {
            // The seed is only the current millisecond (0 to 999), so calls in the same
            // millisecond return the same value.
            var rnd = new Random(DateTime.Now.Millisecond);

            var random = (float)rnd.NextDouble();

            args.Add(random);
        }

        public static void exp(List<object> args) {
            var n = (float)args[0];
            args.Clear();

            var exp = (float)System.Math.Exp(n);

            args.Add(exp);
        }

        public static void floor(List<object> args) {
            var n = (float)args[0];
            args.Clear();

            var floor = (float)System.Math.Floor(n);

            args.Add(floor);
        }

        public static void round(List<object> args) {
            var n = (float)args[0];
            args.Clear();

            // The double overload rounds midpoints to even, so 2.5 gives 2 and 3.5 gives 4.
            var round = (float)System.Math.Round(n);

            args.Add(round);
        }

        public static void abs(List<object> args) {
            var n = (float)args[0];
            args.Clear();

            var abs = System.Math.Abs(n);

            args.Add(abs);
        }

        public static void ceil(List<object> args) {
            var n = (float)args[0];
            args.Clear();

            var ceil = (float)System.Math.Ceiling(n);

            args.Add(ceil);
        }

        public static void sin(List<object> args) {
            var n = (float)args[0];
            args.Clear();

            var sin = (float)System.Math.Sin(n);

            args.Add(sin);
        }

        public static void cos(List<object> args) {
            var n = (float)args[0];
            args.Clear();

            var cos = (float)System.Math.Cos(n);

            args.Add(cos);
        }

        public static void tan(List<object> args) {
            var n = (float)args[0];
            args.Clear();

            var tan = (float)System.Math.Tan(n);

            args.Add(tan);
        }

        public static void acos(List<object> args) {
            var n = (float)args[0];
            args.Clear();

            // Inputs outside -1 to 1 produce NaN, as in asin.
            var acos = (float)System.Math.Acos(n);

            args.Add(acos);
        }

        public static void asin(List<object> args) {
            var n = (float)args[0];
            args.Clear();

            var asin = (float)System.Math.Asin(n);

            args.Add(asin);
        }

        public static void atan(List<object> args) {
            var n = (float)args[0];
            args.Clear();

            var atan = (float)System.Math.Atan(n);

            args.Add(atan);
        }

        public static void atan2(List<object> args) {
            // Entries are x then y, but Atan2 takes y first; [0, 1] gives atan2(1, 0) ≈ 1.5708.
            var x = (float)args[0];
            var y = (float)args[1];
            args.Clear();

            var atan2 = (float)System.Math.Atan2(y, x);

            args.Add(atan2);
        }

        public static void cosh(List<object> args) {
            var n = (float)args[0];
            args.Clear();

            var cosh = (float)System.Math.Cosh(n);

            args.Add(cosh);
        }

        public static void sinh(List<object> args) {
            var n = (float)args[0];
            args.Clear();

            var sinh = (float)System.Math.Sinh(n);

            args.Add(sinh);
        }

        public static void length(List<object> args) {
            // Only a count of exactly three reads a z; two entries treat z as 0, and a fourth
            // entry is ignored.
            bool hasZ = (args.Count == 3);
            var x = (float)args[0];
            var y = (float)args[1];
            var z = hasZ ? (float)args[2] : 0;

            args.Clear();

            // For [3, 4] this gives sqrt(0 + 16 + 9) = 5.
            var length = (float)System.Math.Sqrt(z * z + y * y + x * x);

            args.Add(length);
        }
    }
}
