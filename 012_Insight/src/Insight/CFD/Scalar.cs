/*
 * Field quantity identifiers with explicit codes that leave gaps. Declaration order differs from
 * numeric order: h is 23 but is listed before rho, which is 14.
 */
namespace Insight.CFD
{
    public enum Scalar
    {
        U = 0,
        V = 1,
        W = 2,
        UMag = 9,
        MI = 10,
        P = 11,
        PP = 12,
        T = 13,
        h = 23,
        rho = 14,
        k = 15, 
        omega = 16, 
        epsilon = 17, 
        d = 18, 
        mut = 19,
        Gamma = 20,
        AgeOfAir = 21,
        r = 24,
        Sn = 25,
        Soot = 26,
        G = 27,
        I = 28,
        Ka = 29,
        uu = 30, vv = 31, ww = 32, uv = 33, vw = 34, wu = 35,
        Passive = 40,
        Uc = 50, Vc = 51, Wc = 52, UHat = 53, VHat = 54, WHat = 55,
        /// <summary>
        /// Indexed entries are base plus index, for example Y3 is 100 + 3 = 103.
        /// </summary>
        Y0 = 100, Y1 = 101, Y2 = 102, Y3 = 103, Y4 = 104, Y5 = 105,
        A0 = 200, A1 = 201, A2 = 202, A3 = 203, A4 = 204, A5 = 205,
        Debug = 1000, Undefined = 10000
    }
}
