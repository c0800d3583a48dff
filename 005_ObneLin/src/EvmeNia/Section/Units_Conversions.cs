/*
 * Converts lengths and their second, third, fourth and sixth powers between millimetres and
 * inches, using 25.4 mm per inch raised to the matching power. All ten public conversions round
 * their result to four decimals through Round with auto set to false.
 */
using System;


namespace EvmeNia.Section
{
    public static class Units_Conversions
    {
        /// <summary>
        /// Static fields initialise in textual order, so this base factor must stay above the ones
        /// derived from it.
        /// </summary>
        private static double in2mm_factor = 25.4;
        private static double in2_2_mm2_factor = in2mm_factor * in2mm_factor;
        private static double in3_2_mm3_factor = in2mm_factor * in2mm_factor * in2mm_factor;
        private static double in4_2_mm4_factor = in2mm_factor * in2mm_factor * in2mm_factor * in2mm_factor;
        /// <summary>
        /// The sixth power is the cube factor squared, 25.4^3 * 25.4^3.
        /// </summary>
        private static double in6_2_mm6_factor = in3_2_mm3_factor * in3_2_mm3_factor;
        
        
        /// <summary>
        /// Counts decimal digits by repeatedly taking the fractional part and shifting it left one
        /// place; for 1.25 the steps give 2.5, then 5, then 0, so the count is 2, and zero or
        /// negative input gives 0.
        /// </summary>
        private static
        int DecimalsCount(double v)
        {
            int count = 0;
            
            decimal vv = (decimal)v;
            
            while(vv > 0)
            {
                vv = (vv - (int)vv) * 10;
                if(vv > 0)
                    count++;
            }
            
            // The result is capped at 15, the largest digit count Math.Round accepts for a double.
            return Math.Min(count, 15);
        }
        
        private
        static double Round(double v, bool auto)
        {
            // With auto the value keeps its own digit count; otherwise it is rounded to 4
            // decimals, so mm_to_inches(10) = 0.393700787… becomes 0.3937.
            int count = auto?DecimalsCount(v):4;
                
            return Math.Round(v, count, MidpointRounding.AwayFromZero);
        }
        
        private
        static double RoundUpTo(double v, double m)
        {
            if(m == 0)
                return v;
                
            // Rounds up to a multiple of m, so 7 with m = 5 gives 10; m = 0 returns v unchanged.
            double d = v/m;
            double i = Math.Ceiling(d);
            return i * m;
        }
        
        private
        static double RoundDownTo(double v, double m)
        {
            if(m == 0)
                return v;
                
            double d = v/m;
            // Rounds down to a multiple of m, so 7 with m = 5 gives 5.
            double i = Math.Floor(d);
            return i * m;
        }
        
        private
        static double RoundNearestTo(double v, double m)
        {
            if(m == 0)
                return v;
                
            double d = v/m;
            // 7.5 with m = 5 gives a ratio of 1.5, which rounds away from zero to 2, so the result
            // is 10.
            double i = Math.Round(d, MidpointRounding.AwayFromZero);
            return i * m;
        }    

        public static
        double mm_to_inches(double mm)
        {
            return Round(mm/in2mm_factor, false);
        }
        
        public static
        double Inches_to_mm(double inches)
        {
            return Round(inches*in2mm_factor, false);
        }
        
        public static
        double mm2_to_inches2(double mm2)
        {
            return Round(mm2/in2_2_mm2_factor, false);
        }
        
        public static
        double inches2_to_mm2(double in2)
        {
            // One square inch gives 25.4 * 25.4 = 645.16 mm².
            return Round(in2*in2_2_mm2_factor, false);
        }
        
        public static
        double mm3_to_inches3(double mm3)
        {
            return Round(mm3/in3_2_mm3_factor, false);
        }
        
        public static
        double inches3_to_mm3(double inches3)
        {
            return Round(inches3*in3_2_mm3_factor, false);
        }
        
        public static
        double mm4_to_inches4(double mm4)
        {
            return Round(mm4/in4_2_mm4_factor, false);
        }
        
        public static
        double inches4_to_mm4(double inches4)
        {
            return Round(inches4*in4_2_mm4_factor, false);
        }
        
        public static
        double mm6_to_inches6(double mm6)
        {
            return Round(mm6/in6_2_mm6_factor, false);
        }
        
        public static
        double inches6_to_mm6(double inches6)
        {
            return Round(inches6*in6_2_mm6_factor, false);
        }
    }
}
