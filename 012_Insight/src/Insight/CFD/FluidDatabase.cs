using System;
using System.Collections.Generic;
using System.Linq;
using System.ComponentModel;
using System.Collections.ObjectModel;

using Insight.Common;
using Insight.Common.Units;

namespace Insight.CFD
{
    /// <summary>
    /// A collection of fluids that is serialized to file
    /// </summary>
    [Serializable]
    public class FluidDatabase
    {
        /// <summary>
        /// The standard collection of fluids used by Insight
        /// </summary>
        [System.Xml.Serialization.XmlIgnore]
        public static FluidDatabase StandardFluids;
        /// <summary>
        /// The standard collection of liquids used by Insight
        /// </summary>
        [System.Xml.Serialization.XmlIgnore]
        public static FluidDatabase StandardLiquids;

        /// <summary>
        /// The collection of fluids stored by this instance
        /// </summary>
        public ObservableCollection<Fluid> Fluids { get; set; }


        /// <summary>
        /// Constructor of an empty FluidDatabase
        /// </summary>
        public FluidDatabase()
        {
            Fluids = new ObservableCollection<Fluid>();
        }
        /// <summary>
        /// Constructor using the provided list
        /// </summary>
        internal FluidDatabase(List<Fluid> fluids)
        {
            Fluids = new ObservableCollection<Fluid>(fluids);
        }

        /// <summary>
        /// Reads Fluids from the standard database included with Insight, calculates their
        /// properties, and then sorts the compounds before setting
        /// these to the StandardFluids and StandardLiquids properties.
        /// The standard database of fluids is hosted by the Design Institute for Physical Properties
        /// </summary>
        internal static void InitializeDIPPRDatabase()
        {
            List<Fluid> fluids = new List<Fluid>();

            // The stream is closed only after the package is disposed at the end of the using
            // block.
            System.IO.Stream stream = new System.IO.MemoryStream(Properties.Resources.DIPPR_Database);
            using (OfficeOpenXml.ExcelPackage package = new OfficeOpenXml.ExcelPackage(stream))
            {
                #region Read Data
                OfficeOpenXml.ExcelWorksheets worksheets = package.Workbook.Worksheets;
                OfficeOpenXml.ExcelWorksheet dataSheet = worksheets.Single(ws => ws.Name == "ID");

                //molar mass
                Dictionary<int, float> MW = GetData<int, float>(worksheets.Single(ws => ws.Name == "MW"));
                //enthalpy of formation
                Dictionary<int, float> HOFRs = GetData<int, float>(worksheets.Single(ws => ws.Name == "HFOR"));
                //enthalpy of combustion
                Dictionary<int, float> HOCs = GetData<int, float>(worksheets.Single(ws => ws.Name == "H"));
                //lower flammability limit
                Dictionary<int, float> LFL = GetData<int, float>(worksheets.Single(ws => ws.Name == "FLVL"));
                //upper flammability limit
                Dictionary<int, float> UFL = GetData<int, float>(worksheets.Single(ws => ws.Name == "FLVU"));
                //normal boiling point
                Dictionary<int, float> NBP = GetData<int, float>(worksheets.Single(ws => ws.Name == "NBP"));
                //critical temperature
                Dictionary<int, float> TC = GetData<int, float>(worksheets.Single(ws => ws.Name == "TC"));
                //critical pressure
                Dictionary<int, float> PC = GetData<int, float>(worksheets.Single(ws => ws.Name == "PC"));

                //IDs of equation forms used for calculation functions
                Dictionary<int, int> Tdep_eqnids = GetData<int, int>(worksheets.Single(ws => ws.Name == "TDep_Coefficients"), 2, 2);
                //minimum temperature for calculation
                Dictionary<int, float> Tdep_limitMin = GetData<int, float>(worksheets.Single(ws => ws.Name == "TDep_Coefficients"), 2, 3);
                //maximum temperature for calculation
                Dictionary<int, float> Tdep_limitMax = GetData<int, float>(worksheets.Single(ws => ws.Name == "TDep_Coefficients"), 2, 4);

                //ID's of the Cp coefficients that are valid at 293.15 K
                Dictionary<int, int> Cp_ids = GetCoeffID(worksheets.Single(ws => ws.Name == "ICP"), Tdep_limitMin, Tdep_limitMax);
                //ID's of the viscosity coefficients that are valid at 293.15 K
                Dictionary<int, int> Visc_ids = GetCoeffID(worksheets.Single(ws => ws.Name == "VVS"), Tdep_limitMin, Tdep_limitMax);
                //ID's of the conductivity coefficients that are valid at 293.15 K
                Dictionary<int, int> Cond_ids = GetCoeffID(worksheets.Single(ws => ws.Name == "VTC"), Tdep_limitMin, Tdep_limitMax);
                //ID's of the heat of vaporization coefficients that are valid at 293.15 K
                Dictionary<int, int> Hvap_ids = GetCoeffID(worksheets.Single(ws => ws.Name == "HVP"), Tdep_limitMin, Tdep_limitMax);
                //ID's of the liquid density coefficients that are valid at 293.15 K
                Dictionary<int, int> LiqD_ids = GetCoeffID(worksheets.Single(ws => ws.Name == "LDN"), Tdep_limitMin, Tdep_limitMax);
                //ID's of the liquid Cp coefficients that are valid at 293.15 K
                Dictionary<int, int> LiqCp_ids = GetCoeffID(worksheets.Single(ws => ws.Name == "LCP"), Tdep_limitMin, Tdep_limitMax);

                //the coefficients corresponding to the above correlations, for calculation
                Dictionary<int, float[]> coefficients = GetCoeffData(worksheets.Single(ws => ws.Name == "Coefficients"));
                #endregion

                #region Build Fluids
                int nFluids = dataSheet.Dimension.End.Row;
                int dippr_id;
                Fluid fluid;
                // Data starts on row 2, with columns for ID, name, formula and CAS number.
                for (int i = 2; i <= nFluids; i++)
                {
                    dippr_id = dataSheet.Cells[i, 1].GetValue<int>();
                    fluid = new Fluid();
                    // Any missing entry (molar mass, heats, flammability limits or any of the six
                    // correlations) or a failing equation throws, and the fluid is silently left
                    // out. Only fully described compounds reach the database.
                    try
                    {
                        fluid.DIPPRID = dippr_id;
                        fluid.Name = dataSheet.Cells[i, 2].GetValue<string>();
                        fluid.Formula = dataSheet.Cells[i, 3].GetValue<string>();
                        fluid.CASN = dataSheet.Cells[i, 4].GetValue<string>();
                        fluid.MolarMass = MW[dippr_id];
                        // Absent boiling point and critical values become -1 rather than dropping
                        // the fluid. The -1 critical temperature is still passed to the equations
                        // below.
                        fluid.BoilingPoint = NBP.ContainsKey(dippr_id) ? NBP[dippr_id] : -1;
                        fluid.CriticalTemperature = TC.ContainsKey(dippr_id) ? TC[dippr_id] : -1;
                        fluid.CriticalPressure = PC.ContainsKey(dippr_id) ? PC[dippr_id] : -1;
                        // Both heats are divided by molar mass to go from a per-mole to a per-mass
                        // basis, and the combustion heat is also negated. For example, -800000
                        // with molar mass 16 gives 50000.
                        fluid.HeatOfCombustion = -HOCs[dippr_id] / fluid.MolarMass;
                        fluid.HeatOfFormation = HOFRs[dippr_id] / fluid.MolarMass;
                        fluid.LFL = new VolumeFraction(.01f * LFL[dippr_id], VolumeFractionUnit.percentVolume);
                        fluid.UFL = new VolumeFraction(.01f * UFL[dippr_id], VolumeFractionUnit.percentVolume);

                        fluid.CpCoefficients = coefficients[Cp_ids[dippr_id]];
                        fluid.ViscosityCoefficients = coefficients[Visc_ids[dippr_id]];
                        fluid.ConductivityCoefficients = coefficients[Cond_ids[dippr_id]];
                        fluid.HeatOfVaporizationCoefficients = coefficients[Hvap_ids[dippr_id]];
                        fluid.LiquidDensityCoefficients = coefficients[LiqD_ids[dippr_id]];
                        fluid.LiquidCpCoefficients = coefficients[LiqCp_ids[dippr_id]];

                        fluid.CpEqn = Fluid.GetDIPPREquation(Tdep_eqnids[Cp_ids[dippr_id]]);
                        fluid.ViscosityEqn = Fluid.GetDIPPREquation(Tdep_eqnids[Visc_ids[dippr_id]]);
                        fluid.ConductivityEqn = Fluid.GetDIPPREquation(Tdep_eqnids[Cond_ids[dippr_id]]);
                        fluid.HeatOfVaporizationEqn = Fluid.GetDIPPREquation(Tdep_eqnids[Hvap_ids[dippr_id]]);
                        fluid.LiquidDensityEqn = Fluid.GetDIPPREquation(Tdep_eqnids[LiqD_ids[dippr_id]]);
                        fluid.LiquidCpEqn = Fluid.GetDIPPREquation(Tdep_eqnids[LiqCp_ids[dippr_id]]);

                        // Properties are evaluated at 293.15 K, the same temperature GetCoeffID
                        // uses to pick the correlations. Each equation therefore runs inside the
                        // range of the set chosen for it where one exists.
                        fluid.MolecularViscosity = fluid.ViscosityEqn(273.15f + 20, fluid.CriticalTemperature, fluid.ViscosityCoefficients);
                        fluid.Conductivity = fluid.ConductivityEqn(273.15f + 20, fluid.CriticalTemperature, fluid.ConductivityCoefficients);
                        fluid.HeatOfVaporization = fluid.GetHeatOfVaporization(fluid.BoilingPoint);
                        // Cp is divided by molar mass for a per-mass value, like the heats above.
                        fluid.Cp = fluid.CpEqn(273.15f + 20, fluid.CriticalTemperature, fluid.CpCoefficients) / fluid.MolarMass;

                        // These run only after every coefficient and equation is assigned, and a
                        // failure here also drops the fluid.
                        fluid.CalcProperties();
                        fluid.CalcStoichiometric();

                        fluids.Add(fluid);
                    }
                    catch (Exception)
                    {
                    }
                }
                #endregion
            }
            stream.Close();

            //order alphabetically, then move compounds that start with a number under the Letters
            fluids = fluids.OrderBy(f => f.Name).ToList();
            // Only a leading digit parses, so names such as "1-BUTENE" move after all letter-named
            // compounds. They keep their alphabetical order because OrderBy, Where and Except
            // preserve order.
            var numberStarts = fluids.Where(f => double.TryParse(f.Name.Substring(0, 1), out double dummy)).ToList();
            fluids = fluids.Except(numberStarts).ToList();
            fluids.AddRange(numberStarts);

            // Single throws unless exactly one loaded fluid matches. Each of these compounds must
            // be in the workbook and survive the loop above, or initialization fails.
            Fluid.Air = fluids.Single(f => f.Name == "AIR");
            Fluid.CO2 = fluids.Single(f => f.Formula == "CO2");
            Fluid.H20 = fluids.Single(f => f.Formula == "H2O");
            Fluid.N2 = fluids.Single(f => f.Formula == "N2");
            Fluid.O2 = fluids.Single(f => f.Formula == "O2");
            // Renamed after sorting, so water keeps the position of its sheet name in the list.
            Fluid.H20.Name = "WATER";

            StandardFluids = new FluidDatabase(fluids);
            // Both databases hold the same Fluid instances, so changes to a fluid through one are
            // seen in the other.
            StandardLiquids = new FluidDatabase(fluids.Where(f => f.HasLiquidData).ToList());
        }

        private static Dictionary<TKey, TValue> GetData<TKey, TValue>(OfficeOpenXml.ExcelWorksheet worksheet,
            int startRow = 1, int dataColumn = 2)
        {
            // The row count is only a capacity hint.
            Dictionary<TKey, TValue> dict = new Dictionary<TKey, TValue>(worksheet.Dimension.End.Row);
            TKey key = default;
            TValue value;
            TKey lastKey = default;

            List<TValue> modes = new List<TValue>();
            // i is the last used row and is included.
            for (int i = worksheet.Dimension.End.Row, row = startRow; row <= i; row++)
            {
                key = worksheet.Cells[row, 1].GetValue<TKey>();
                value = worksheet.Cells[row, dataColumn].GetValue<TValue>();

                // A run of consecutive rows with the same key ends when the key changes or at the
                // last row. The first value of each key is stored at once and replaced below by
                // the mode of its run if the run had several rows.
                if (!key.Equals(lastKey) || row == i)
                {
                    // Example: rows for key 5 holding 2, 3, 3 leave dict[5] = 3 once key 6 begins;
                    // a single-row run keeps its value.
                    if (modes.Count > 1 && dict.ContainsKey(lastKey))
                    {
                        dict[lastKey] = Utilities.GetMode(modes);
                    }
                    // A key that reappears after another key keeps its stored value unless its new
                    // run also has several rows, whose mode then overwrites it.
                    if (!dict.ContainsKey(key))
                    {
                        dict.Add(key, value);
                    }
                    lastKey = key;
                    modes = new List<TValue>(1) { value };
                }
                else
                {
                    modes.Add(value);
                }
            }
            return dict;
        }
        private static Dictionary<int, int> GetCoeffID(OfficeOpenXml.ExcelWorksheet worksheet, Dictionary<int, float> Tmin, Dictionary<int, float> Tmax)
        {
            Dictionary<int, int> dict = new Dictionary<int, int>(worksheet.Dimension.End.Row);

            int fluidID, value;
            int nRows = worksheet.Dimension.End.Row;
            int nPrev;
            float temperature = 273.15f + 20;
            for (int row = 2; row <= nRows; row++)
            {
                fluidID = worksheet.Cells[row, 1].GetValue<int>();
                // Rows with a blank or zero fluid ID are skipped.
                if (fluidID != 0)
                {
                    value = worksheet.Cells[row, 2].GetValue<int>();
                    if (dict.ContainsKey(fluidID))
                    {
                        nPrev = dict[fluidID];
                        if (nPrev != value)
                        {
                            // The first coefficient set listed for a fluid is kept without a range
                            // check. A later set replaces it only when the kept one is out of
                            // range at 293.15 K and the later one is in range, so a fluid with no
                            // valid set still gets its first one. Tmin and Tmax are keyed by
                            // coefficient set ID, not fluid ID, and an ID missing from them throws
                            // KeyNotFoundException.
                            if (Tmin[nPrev] <= temperature && temperature <= Tmax[nPrev])
                            {
                                //keep the previous coefficients, they are already valid
                            }
                            else
                            {
                                if (Tmin[value] <= temperature && temperature <= Tmax[value])
                                {
                                    dict[fluidID] = value;
                                }
                            }
                        }
                    }
                    else
                    {
                        dict.Add(fluidID, value);
                    }
                }
            }

            return dict;
        }
        private static Dictionary<int, float[]> GetCoeffData(OfficeOpenXml.ExcelWorksheet worksheet)
        {
            Dictionary<int, float[]> dict = new Dictionary<int, float[]>();
            int nFluids;
            int startRow, lastRow;
            int nCols;
            float[] coeffs;

            int nRows = worksheet.Dimension.End.Row;
            // After each block, dRow is set to its last row and then incremented, so the next
            // block starts on the row right after it.
            for (int dRow = 2; dRow <= nRows; dRow = lastRow, dRow++)
            {
                nFluids = worksheet.Cells[dRow, 1].GetValue<int>();
                startRow = dRow;
                lastRow = startRow;
                for (int row = dRow + 1; row <= nRows; row++)
                {
                    if (row == nRows)
                    {
                        lastRow = row;
                        break;
                    }

                    // Consecutive rows sharing a set ID in column 1 form one coefficient array in
                    // column 2 order. For example, three rows with ID 40 followed by one with ID
                    // 41 give dict[40] a length of 3.
                    if (worksheet.Cells[row, 1].GetValue<int>() != nFluids)
                    {
                        lastRow = row - 1;
                        break;
                    }
                }

                nCols = lastRow - startRow + 1;
                coeffs = new float[nCols];
                for (int i = 0; i < nCols; i++)
                {
                    coeffs[i] = worksheet.Cells[startRow + i, 2].GetValue<float>();
                }

                if (dict.ContainsKey(nFluids))
                {
                    // A set ID that reappears after other IDs has its later values appended to the
                    // earlier array.
                    dict[nFluids] = dict[nFluids].ToList().Concat(coeffs.ToList()).ToArray();
                }
                else
                {
                    dict.Add(nFluids, coeffs);
                }

            }

            return dict;
        }

        /// <summary>
        /// Gets a value indicating whether a fluid with the same dippr id 
        /// is already contained in the database
        /// </summary>
        internal bool Contains(Fluid fluid)
        {
            return Fluids.Any(f => fluid.Equals(f));
        }
        /// <summary>
        /// Adds the unique fluids of another FluidDatabase to this one. Duplicate
        /// fluids are excluded, including those in the StandardFluids, and
        /// the added fluids are returned to optionally add to another FluidDatabase
        /// </summary>
        internal List<Fluid> Add(FluidDatabase another)
        {
            return Add(another.Fluids.ToList());
        }
        /// <summary>
        /// Adds the unique fluids of a list of Fluids to this database. Duplicate
        /// fluids are excluded, including those in the StandardFluids, and
        /// the added fluids are returned to optionally add to another FluidDatabase
        /// </summary>
        internal List<Fluid> Add(List<Fluid> fluids)
        {
            // StandardFluids must already be initialized or this throws. Distinct removes
            // duplicates within the list using Fluid.Equals, as Contains does.
            var added = fluids.Distinct().Where(f => !Contains(f) && !StandardFluids.Contains(f)).ToList();
            Fluids.AddRange(added);
            return added;
        }

        /// <summary>
        /// Occurs when a property value changes.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;
    }

}
