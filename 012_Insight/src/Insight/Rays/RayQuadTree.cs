/*
 * Builds a base grid of rays over azimuth and elevation, each spanning 0 to pi, and groups
 * neighbouring rays into quads. The resolution constructor sets both counts and builds
 * immediately, while the parameterless one leaves the tree empty until Create is called. Pole rays
 * are shared, so Rays holds each distinct ray once while the quads may reference the same ray from
 * several columns.
 */
using System;
using System.Collections.Generic;

namespace Insight.Rays
{
    internal class RayQuadTree
    {
        #region Fields
        int maxLevel = 4;
        int numAz = 8, numEl = 8;
        List<Ray> rays = new List<Ray>();
        #endregion

        #region Properties
        internal int MaxLevel
        {
            get => maxLevel;

            set => maxLevel = value;
        }

        internal int NumAz
        {
            get => numAz;

            set => numAz = value;
        }

        internal int NumEl
        {
            get => numEl;

            set => numEl = value;
        }

        internal RayQuad[] BaseQuads { get; set; }

        internal List<Ray> Rays { get => rays; set => rays = value; }
        #endregion

        #region Methods
        #region Constructors
        internal RayQuadTree()
        {

        }

        internal RayQuadTree(int resolution)
        {
            this.NumAz = resolution;
            this.NumEl = resolution;
            Create();
        }
        #endregion

        internal void Create()
        {
            this.CreateBase();
            
        }

        internal void CreateBase()
        {
            // One more ray than intervals per axis: a resolution of 8 gives a 9 by 9 index grid of
            // 81 slots.
            int numAz = this.NumAz + 1, numEl = this.NumEl + 1;
            Ray[] rayStructure = new Ray[numAz * numEl];
            double dAz = Math.PI / this.NumAz, dEl = Math.PI / this.NumEl;
            int iAz, minIndex;
            RayQuad[] baseQuads;
            RayQuad quad;

            for (int i = 0; i < numAz; i++)
            {
                iAz = i * numEl;
                for (int j = 0; j < numEl; j++)
                {
                    // The first and last elevation rows are the poles, so every column after the
                    // first points to column 0's pole rays instead of creating new ones; with
                    // resolution 8 this gives 9 + 8 * 7 = 65 distinct rays.
                    if (j == 0 || j == numEl - 1)
                    {
                        if (iAz > 0)
                        {
                            rayStructure[iAz + j] = rayStructure[j];
                            continue;
                        }
                    }
                    rayStructure[iAz + j] = new Ray(i * dAz, j * dEl);
                    this.Rays.Add(rayStructure[iAz + j]);
                }
            }
            
            baseQuads = new RayQuad[this.NumAz * this.NumEl];
            for (int i = 0; i < this.NumAz; i++)
            {
                iAz = i * this.NumEl;
                for (int j = 0; j < this.NumEl; j++)
                {
                    // Ray (i, j) sits at i * (NumEl + 1) + j, which equals j + i * NumEl + i; for
                    // resolution 8, quad (1, 2) starts at 11, and its other corners are 12, 20 and
                    // 21.
                    minIndex = j + iAz + i;
                    quad = new RayQuad { Rays = new Ray[] { rayStructure[minIndex], rayStructure[minIndex + 1], rayStructure[minIndex + numEl], rayStructure[minIndex + numEl + 1] } };
                    baseQuads[iAz + j] = quad;
                }
            }
            this.BaseQuads = baseQuads;
        }
        #endregion
    }
}
