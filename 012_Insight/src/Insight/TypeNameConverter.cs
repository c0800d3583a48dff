/*
 * Resolves the type names read from a serialized stream to concrete types while deserializing, so
 * that names recorded under one namespace can load as types held under other names in the
 * executing assembly. A static table maps known full names straight to types. A generic type name
 * whose first type argument is in the table is rebuilt with the mapped argument and resolved
 * through Type.GetType. Any other name goes to Type.GetType together with the assembly name from
 * the stream, and a name that still cannot be resolved binds to int rather than null.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;

namespace Insight
{
    /// <summary>
    /// A formatter that uses this binder calls BindToType once for each type name it meets in the
    /// stream, and it creates whatever type is returned.
    /// </summary>
    internal class TypeNameConverter : SerializationBinder
    {
        List<string> TypeNames = new List<string>();
        List<string> ErrorTypes = new List<string>();
        public TypeNameConverter() { }

        /// <summary>
        /// Each table entry below looks up its target type by full name in this assembly.
        /// Assembly.GetType returns null for a name it does not find, so a table value can be null.
        /// This field must stay declared above typeConversions, because static initializers run in
        /// textual order and the table reads this field while it is being built.
        /// </summary>
        static System.Reflection.Assembly insightAssembly = System.Reflection.Assembly.GetExecutingAssembly();

        /// <summary>
        /// Keys are full type names exactly as the stream records them, without any assembly part.
        /// Values are the types to bind to instead. Matching is exact and case-sensitive. A
        /// duplicate key would make the collection initializer throw, which surfaces as a
        /// TypeInitializationException the first time the class is used.
        /// </summary>
        static Dictionary<string, Type> typeConversions = new Dictionary<string, Type>()
        {
            { "Detect3D.Project", insightAssembly.GetType("Detect3D.Project") },
            { "Detect3D.RayCast3D.Project", insightAssembly.GetType("Detect3D.FireMapping.Project") },
            { "Detect3D.Release3D.Project", insightAssembly.GetType("Detect3D.GasMapping.Project") },
            { "Detect3D.ProjectOptions", insightAssembly.GetType("Detect3D.ProjectOptions") },
            { "Detect3D.ApplicationOptions", insightAssembly.GetType("Detect3D.Detect3DAppSetup") },
            { "Detect3D.Geometry", insightAssembly.GetType("Insight.Geometry.Geometry") },
            { "Detect3D.Location", insightAssembly.GetType("Insight.Location") },
            { "Detect3D.RiskGrade", insightAssembly.GetType("Detect3D.RiskGrade") },
            { "Detect3D.ViewCamera", insightAssembly.GetType("Insight.UserInterface.ViewCamera") },
            { "Detect3D.Contour", insightAssembly.GetType("Detect3D.Contour") },
            { "Detect3D.OffsetSystem", insightAssembly.GetType("Detect3D.OffsetSystem") },
            { "Detect3D.CoverageReference", insightAssembly.GetType("Detect3D.CoverageReference") },
            { "Detect3D.CoverageType", insightAssembly.GetType("Detect3D.CoverageType") },
            { "Detect3D.CoverageResults", insightAssembly.GetType("Detect3D.CoverageResults") },
            { "Detect3D.CoverageResultsType", insightAssembly.GetType("Detect3D.CoverageResultsType") },
            { "Detect3D.Isovolume", insightAssembly.GetType("Detect3D.Isovolume") },
            { "Detect3D.NullZone", insightAssembly.GetType("Detect3D.NullZone") },
            { "Detect3D.SubZone", insightAssembly.GetType("Detect3D.SubZone") },
            { "Detect3D.SubzoneType", insightAssembly.GetType("Detect3D.SubzoneType") },
            { "Detect3D.Zone", insightAssembly.GetType("Detect3D.Zone") },
            { "Detect3D.ZoneType", insightAssembly.GetType("Detect3D.ZoneType") },
            { "Detect3D.ZoneFilletingType", insightAssembly.GetType("Detect3D.ZoneFilletingType") },
            { "Detect3D.LicenseKey", insightAssembly.GetType("Detect3D.LicenseKey") },
            { "Detect3D.ZoneLicenseType", insightAssembly.GetType("Detect3D.ZoneLicenseType") },
            { "Detect3D.StickyNote", insightAssembly.GetType("Insight.Common.StickyNote") },
            { "Detect3D.StickyNoteCollection", insightAssembly.GetType("Insight.Common.StickyNoteCollection") },
            { "Detect3D.UserInterface.CreateGeometry.CreateGeometryProject", insightAssembly.GetType("Insight.CreateGeometry.CreateGeometryProject") },
            { "Detect3D.UserInterface.CreateGeometry.Grid", insightAssembly.GetType("Insight.CreateGeometry.Grid") },
            { "Detect3D.UserInterface.CreateGeometry.Canvas", insightAssembly.GetType("Insight.CreateGeometry.Canvas") },
            { "Detect3D.UserInterface.CreateGeometry.CGSurface", insightAssembly.GetType("Insight.CreateGeometry.CGSurface") },
            { "Detect3D.UserInterface.CreateGeometry.CGLine", insightAssembly.GetType("Insight.CreateGeometry.CGLine") },
            { "Detect3D.UserInterface.CreateGeometry.CGImage", insightAssembly.GetType("Insight.CreateGeometry.CGImage") },
            { "Detect3D.UserInterface.CreateGeometry.CanvasPoint3D", insightAssembly.GetType("Insight.CreateGeometry.CanvasPoint3D") },
            { "Detect3D.UserInterface.CreateGeometry.CanvasVector3D", insightAssembly.GetType("Insight.CreateGeometry.CanvasVector3D") },
            { "Detect3D.UserInterface.ViewModels.LayerViewModel", insightAssembly.GetType("Insight.Geometry.LayerViewModel") },
            { "Detect3D.GeometryColorMethod", insightAssembly.GetType("Insight.Geometry.GeometryColorMethod") },
            { "Detect3D.CompTriangle", insightAssembly.GetType("Insight.Maths.InsightTriangle") },
            { "Detect3D.D3DMesh", insightAssembly.GetType("Insight.Maths.InsightMesh") },
            { "Detect3D.LengthPoint", insightAssembly.GetType("Insight.Maths.LengthPoint") },
            { "Detect3D.LengthPoint3D", insightAssembly.GetType("Insight.Maths.LengthPoint3D") },
            { "Detect3D.LengthVector3D", insightAssembly.GetType("Insight.Maths.LengthVector3D") },
            { "Detect3D.Point3F", insightAssembly.GetType("Insight.Maths.Point3F") },
            { "Detect3D.Vector3F", insightAssembly.GetType("Insight.Maths.Vector3F") },
            { "Detect3D.RayCast3D.FireZone", insightAssembly.GetType("Detect3D.FireMapping.FireZone") },
            { "Detect3D.RayCast3D.FlameDetector", insightAssembly.GetType("Detect3D.FireMapping.FlameDetector") },
            { "Detect3D.RayCast3D.FlameDetectorModel", insightAssembly.GetType("Detect3D.FireMapping.FlameDetectorModel") },
            { "Detect3D.RayCast3D.EdgeBlendingType",  insightAssembly.GetType("Detect3D.FireMapping.EdgeBlendingType")},
            { "Detect3D.RayCast3D.FlameDetectorModelDatabase", insightAssembly.GetType("Detect3D.FireMapping.FlameDetectorModelDatabase") },
            { "Detect3D.RayCast3D.Target", insightAssembly.GetType("Detect3D.FireMapping.Target") },
            { "Detect3D.RayCast3D.TargetType", insightAssembly.GetType("Detect3D.FireMapping.TargetType") },
            { "Detect3D.FireCoverageMethod", insightAssembly.GetType("Detect3D.FireCoverageMethod") },
            { "Detect3D.RayCast3D.FireCoverageSettings", insightAssembly.GetType("Detect3D.FireMapping.FireCoverageSettings") },
            { "Detect3D.RayCast3D.BoxCoverageSettings", insightAssembly.GetType("Detect3D.FireMapping.BoxCoverageSettings") },
            { "Detect3D.RayCast3D.SphereCoverageSettings", insightAssembly.GetType("Detect3D.FireMapping.SphereCoverageSettings") },
            { "Detect3D.Release3D.GasZone", insightAssembly.GetType("Detect3D.GasMapping.GasZone") },
            { "Detect3D.Release3D.PointGasDetector", insightAssembly.GetType("Detect3D.GasMapping.PointGasDetector") },
            { "Detect3D.Release3D.LineGasDetector",  insightAssembly.GetType("Detect3D.GasMapping.LineGasDetector")},
            { "Detect3D.Release3D.AcousticLeakDetector", insightAssembly.GetType("Detect3D.GasMapping.AcousticLeakDetector") },
            { "Detect3D.Release3D.CloudDiameterMode", insightAssembly.GetType("Detect3D.GasMapping.CloudDiameterMode") },
            { "Detect3D.Release3D.GasType", insightAssembly.GetType("Insight.Common.Units.GasType") },
            { "Detect3D.Release3D.GasConcentration", insightAssembly.GetType("Insight.Common.Units.GasConcentration") },
            { "Detect3D.Release3D.GasConcentrationLineIntegral", insightAssembly.GetType("Insight.Common.Units.GasConcentrationLineIntegral") },
            { "Detect3D.LengthUnit", insightAssembly.GetType("Insight.Common.Units.LengthUnit") },
            { "Detect3D.VelocityUnit", insightAssembly.GetType("Insight.Common.Units.VelocityUnit") },
            { "Detect3D.PressureUnit", insightAssembly.GetType("Insight.Common.Units.PressureUnit") },
            { "Detect3D.TemperatureUnit", insightAssembly.GetType("Insight.Common.Units.TemperatureUnit") },
            { "Detect3D.TimeUnit", insightAssembly.GetType("Insight.Common.Units.TimeUnit") },
            { "Detect3D.GasConcentrationUnit", insightAssembly.GetType("Insight.Common.Units.GasConcentrationUnit") },
            { "Detect3D.Optimization.DoubleSet", insightAssembly.GetType("Insight.Optimization.DoubleSet") },
            { "Detect3D.Optimization.Gene", insightAssembly.GetType("Insight.Optimization.Gene") },
            { "Detect3D.Optimization.GeneticAlgorithm", insightAssembly.GetType("Insight.Optimization.GeneticAlgorithm") },
            { "Detect3D.Optimization.GlobalSettings", insightAssembly.GetType("Insight.Optimization.GlobalSettings") },
            { "Detect3D.Optimization.LocalOptimizerType", insightAssembly.GetType("Insight.Optimization.LocalOptimizerType") },
            { "Detect3D.Optimization.SelectionMethod", insightAssembly.GetType("Insight.Optimization.SelectionMethod") },
            { "Detect3D.Optimization.Individual", insightAssembly.GetType("Insight.Optimization.Individual") },
            { "Detect3D.Optimization.Population", insightAssembly.GetType("Insight.Optimization.Population") },
            { "Detect3D.Optimization.PopulationStatistics", insightAssembly.GetType("Insight.Optimization.PopulationStatistics") },
            { "Detect3D.Optimization.ProblemDefinitions.LogEntry", insightAssembly.GetType("Insight.Optimization.LogEntry") },
            { "Detect3D.Optimization.LocationSet", insightAssembly.GetType("Insight.Optimization.LocationSet") },
            { "Detect3D.Optimization.ProblemDefinitions.CoverageSet", insightAssembly.GetType("Detect3D.Optimization.CoverageSet") },
            { "Detect3D.Optimization.FlameDetectorSet", insightAssembly.GetType("Detect3D.Optimization.FlameDetectorSet") },
            { "Detect3D.Optimization.ProblemDefinitions.FlameDetectorLayout", insightAssembly.GetType("Detect3D.Optimization.FlameDetectorLayout")},
            { "Detect3D.Optimization.ProblemDefinitions.InitialLayoutOptions", insightAssembly.GetType("Detect3D.Optimization.InitialLayoutOptions") },
            { "Detect3D.Optimization.ProblemDefinitions.GeneType", insightAssembly.GetType("Detect3D.Optimization.GeneType") } ,
            { "Detect3D.Optimization.ProblemDefinitions.FlameDetectorLayoutSettings", insightAssembly.GetType("Detect3D.Optimization.FlameDetectorLayoutSettings") },
            { "Insight.CFD.PostProcessing.ColorStyle", insightAssembly.GetType("Insight.PostProcessing.ColorStyle") },
            { "Insight.CFD.PostProcessing.OffsetSystem", insightAssembly.GetType("Insight.PostProcessing.OffsetSystem") },
        };

        /// <summary>
        /// Returns the type to instantiate for a serialized name. A table hit returns its mapped
        /// type and ignores assemblyName. A generic name is rewritten only for its first type
        /// argument. Every other name is resolved through Type.GetType, and null from any path is
        /// replaced by typeof(int).
        /// </summary>
        public override Type BindToType(string assemblyName, string typeName)
        {
            Type convertedType;
            // An exact match on the whole name takes priority over the generic and fallback paths,
            // whatever assembly the stream recorded.
            if (typeConversions.Keys.Contains(typeName))
            {
                convertedType = typeConversions[typeName];
            }
            else if (typeName.Contains("[["))
            {
                //This logic is designed to take generics into account.
                string[] splitString = typeName.Split('[', ']');
                string typeString = splitString[2];
                // Drops the assembly part after the first comma, leaving the argument's full name
                // (for example "Detect3D.Zone") to look up in the table.
                string type = typeString.Split(new char[] { ',' })[0];

                if (typeConversions.ContainsKey(type))
                {
                    Type conversion = typeConversions[type];
                    // Skips the generic prefix, the two opening brackets and the first argument's
                    // text, so that everything after it is kept unchanged. In the List example
                    // this leaves "]]". In the Dictionary example it leaves ",[V, a]]", so later
                    // arguments keep their original names.
                    string rest = typeName.Substring(splitString[0].Length + 2 + typeString.Length);
                    // Splices in the mapped type's full name and its own assembly's full name, so
                    // that the argument resolves against the assembly that holds the mapped type
                    // rather than the one named in the stream.
                    string newType = splitString[0] + "[[ " + conversion.FullName + ", " + conversion.Assembly.FullName + rest;

                    convertedType = Type.GetType(string.Format("{0}, {1}", newType, assemblyName));
                    // The stream's assembly name is appended after the rebuilt generic name, so
                    // the outer generic type itself is still located through the recorded
                    // assembly. Type.GetType returns null on failure here rather than throwing.
                    convertedType = Type.GetType(newType + ", " + assemblyName);
                }
                else
                {
                    // A generic name whose first argument is not in the table is resolved as
                    // written, with the recorded assembly appended to form an assembly-qualified
                    // name.
                    convertedType = Type.GetType(typeName + ", " + assemblyName);
                }

            }
            else
            {
                // The same assembly-qualified lookup is used for a plain, non-generic name that is
                // not in the table.
                convertedType = Type.GetType(typeName + ", " + assemblyName);
            }

            // This catches every unresolved case: a null table value, a failed Type.GetType on
            // either generic path, and an unknown plain name. All of them bind to int, so the
            // binder never returns null to the formatter.
            if (convertedType == null)
                convertedType = typeof(int);

            return convertedType;
        }
    }
}
