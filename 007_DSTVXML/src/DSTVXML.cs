/*
 * Builds an XML description of one steel workpiece, either from a DSTV NC file or a CAM file, or
 * from XML loaded as it is. LoadFile detects the input format, fills the Piece and remembers the
 * file path. CreateDSTVXML then uses both to build a new NC-DATA document: one Create helper per
 * section, with empty elements pruned as they are added. The original file's lines are embedded,
 * with DataLocation records marking header and stamp values that can be edited.
 * GetAllModifiableAttributes reads those records back, and UpdateAllModifiableAttributes writes
 * new values into the summary attributes, the records and the stored lines, then replaces the
 * whole document. LoadFile must succeed before CreateDSTVXML, because building reads mPiece and
 * mFileName.
 */
using System;
using System.Xml;
using System.Xml.Linq;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using AC.StruCam;
using AC.StruCam.IO;
using AC.DSTV;
using System.IO;
using System.Reflection;
using AC.CamDstv;
using System.Globalization;
using System.Text.RegularExpressions;

namespace DSTVXML
{
    public class DSTVXML
    {
        /// <summary>
        /// Set only by LoadFile, and read by every Create helper; it is still null after
        /// LoadXMLFile or LoadXML, so building fails then.
        /// </summary>
        private Piece mPiece = null;
        /// <summary>
        /// The document that every Create helper writes into through CreateElement and
        /// CreateAttribute. CreateDSTVXML, LoadXML and UpdateAllModifiableAttributes replace the
        /// object itself, so a reference taken earlier from the XML property can go stale.
        /// </summary>
        private XmlDocument mXML = null;
        /// <summary>
        /// Names the element that holds each stored file line ("DSTV", "CAMv11" or "CAMv12"), and
        /// selects the parsing rules in DetectModifiableData.
        /// </summary>
        private CAMFormat mCAMFormat = CAMFormat.Unknown;
        /// <summary>
        /// Stays empty until LoadFile succeeds; CreateOriginalFileNode reads this path again to
        /// copy the raw lines.
        /// </summary>
        private string mFileName = String.Empty;
        private List<StruMISAttribute> mModifiableAttributes = new List<StruMISAttribute>();
        /// <summary>
        /// Static, so one formatter is shared by every instance, and each constructor call sets the
        /// same two separators again.
        /// </summary>
        private static NumberFormatInfo englishNFI = new NumberFormatInfo();

        /// <summary>
        /// Unknown is the first member and therefore the default value, which is what
        /// SingleOrDefault yields when no OriginalFile element exists.
        /// </summary>
        public enum CAMFormat
        {
            Unknown,
            DSTV,
            CAMv11,
            CAMv12
        }

        /// <summary>
        /// Progress of the one-time stamp search in DetectModifiableData: False until the trigger
        /// line is seen, True for exactly one following data line, then Complete for the rest of
        /// the file.
        /// </summary>
        public enum AttributeSearch
        {
            False,
            True,
            Complete
        }

        /// <summary>
        /// Picks which shape table DSTVReferenceCode uses; Hole and Text share one table and
        /// Contour has its own.
        /// </summary>
        public enum ReferenceType
        {
            Hole,
            Contour,
            Text
        }

        public DSTVXML()
        {
            mXML = new XmlDocument();
            // A new NumberFormatInfo is culture-independent; fixing the decimal separator makes
            // 12.5 format as "12.5" even when the current culture writes a comma.
            englishNFI.NumberGroupSeparator = ",";
            englishNFI.NumberDecimalSeparator = ".";
        }

        public Piece Piece
        {
            get { return mPiece; }
        }

        public XmlDocument XML
        {
            get { return mXML; }
        }

        public CAMFormat OriginalCAMFormat
        {
            get { return mCAMFormat; }
        }

        /// <summary>
        /// Returns false on any exception instead of throwing. mFileName changes only on success,
        /// but in the CAM branch mPiece has already been replaced by a new Piece before Load runs.
        /// </summary>
        public bool LoadFile(string fileName)
        {
            try
            {
                CAMFormat camFormat = CAMFormat.Unknown;
                using (StreamReader sr = new StreamReader(fileName))
                {
                    string sLine = string.Empty;
                    // Stops at the first matching line or at end of file; no match means the CAM
                    // path is taken.
                    while ((sLine = sr.ReadLine()) != null && camFormat == CAMFormat.Unknown)
                    {
                        // The line must begin with ST and hold nothing after it except spaces, so
                        // "ST  " matches while "STEEL" and " ST" do not.
                        if (sLine.StartsWith("ST") && sLine.Trim().Length == 2)
                        {
                            camFormat = CAMFormat.DSTV;
                        }
                    }
                }
                if (camFormat == CAMFormat.DSTV)
                {
                    // The DSTV reader builds the Piece itself through Process, while the CAM path
                    // fills a Piece that this class creates.
                    TALLENEX.DstvReader.Reader reader = new TALLENEX.DstvReader.Reader();
                    reader.Read(fileName);
                    mPiece = reader.Process();
                    mCAMFormat = CAMFormat.DSTV;
                }
                else
                {
                    CamFileStruCad camFile = new CamFileStruCad();
                    mPiece = new Piece();
                    camFile.Load(fileName);
                    camFile.Process(mPiece);
                    // Only version 30 counts as CAMv12; every other version number is recorded as
                    // CAMv11.
                    if (mPiece.Version == 30) { mCAMFormat = CAMFormat.CAMv12; }
                    else { mCAMFormat = CAMFormat.CAMv11; }
                }
                mFileName = fileName;
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        public bool LoadXMLFile(string fileName)
        {
            try
            {
                // A null resolver makes Load fetch no external DTDs or entities that the file
                // refers to.
                mXML.XmlResolver = null;
                // Loads into the current document object, so a document earlier handed to LoadXML
                // is overwritten in place.
                mXML.Load(fileName);
                // Reads the format back from the type attribute written by CreateOriginalFileNode.
                // No OriginalFile gives Unknown; two or more, or a name outside the enum, throw
                // and return false, though mXML already holds the new content.
                mCAMFormat = XMLDocumentToXDocument(mXML).Descendants("OriginalFile").Select(e => (CAMFormat)Enum.Parse(typeof(CAMFormat), e.Attribute("type").Value)).SingleOrDefault();
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        public bool LoadXML(XmlDocument xml)
        {
            try
            {
                // Keeps the caller's object rather than a copy, so later edits through this class
                // reach that document until UpdateAllModifiableAttributes replaces it.
                mXML = xml;
                mCAMFormat = XMLDocumentToXDocument(mXML).Descendants("OriginalFile").Select(e => (CAMFormat)Enum.Parse(typeof(CAMFormat), e.Attribute("type").Value)).SingleOrDefault();
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        public bool CreateDSTVXML()
        {
            try
            {
                // The old document is dropped at once, so a failure partway through leaves the
                // partly built tree in mXML while false is returned.
                mXML = new XmlDocument();
                mXML.AppendChild(mXML.CreateXmlDeclaration("1.0", "UTF-16", "no"));
                mXML.AppendChild(mXML.CreateComment("Converted on: " + DateTime.Now + " By LORVIVIA DSTVXML Converter."));
                XmlNode dxRootNode = mXML.CreateElement("NC-DATA");
                // The root and, below, global, Contours, Scribes and OriginalFile are added
                // without the data check, because they are empty when created and get their
                // content later or are always wanted.
                AddElementToParent(mXML, dxRootNode, false);
                XmlNode dxNCInfoNode = CreateWorkpieceNode();
                AddElementToParent(dxRootNode, dxNCInfoNode);

                //Add 'Creator' node to 'NCInfo' node
                AddElementToParent(dxNCInfoNode, CreateCreatorNode());

                //Add 'Projects' node to 'NCInfo' node
                AddElementToParent(dxNCInfoNode, CreateProjectNode());

                XmlNode plateNode = CreateProfileOrPlateNode();
                AddElementToParent(dxNCInfoNode, plateNode);

                XmlNode globalNode = CreateGlobalNode();
                // Global gets its children only after it is attached; if the checked adds below
                // put nothing into it, it is removed at the end.
                AddElementToParent(plateNode, globalNode, false);

                AddElementToParent(globalNode, CreateSurfaceTreatmentNode());
                AddElementToParent(globalNode, CreateToleranceNode());
                AddElementToParent(globalNode, CreateMitresAndCutsNode());
                AddElementToParent(globalNode, CreateUserProfileNode());
                AddElementToParent(globalNode, CreatePlaneDefinitionNode());

                // The order of these calls fixes the order of elements under the plate or profile
                // node: holes, contours, camber, scribing, then text.
                AddElementsToParent(plateNode, CreateHoleNodes());
                AddElementsToParent(plateNode, CreateContourNodes(), false);
                // The bended-parts element is created empty, so the data check keeps it out of
                // global.
                AddElementToParent(globalNode, CreateBendedPartsNode());
                AddElementsToParent(plateNode, CreateCamberNodes());
                AddElementsToParent(plateNode, CreateScribeNodes(), false);
                AddElementsToParent(plateNode, CreateTextNodes());

                //Add 'OriginalFile' node to 'NCInfo' node
                AddElementToParent(dxNCInfoNode, CreateOriginalFileNode(), false);

                if (globalNode.ChildNodes.Count == 0)
                {
                    plateNode.RemoveChild(globalNode);
                }
                return true;
            }
            catch(Exception)
            {
                return false;
            }
        }

        private XmlNode CreateWorkpieceNode()
        {
            XmlNode xmlNode = mXML.CreateElement("workpiece");
            // AddAttributeToElement skips null and empty values, so a piece without a contract
            // simply has no order attribute.
            AddAttributeToElement(xmlNode, "order", mPiece.Contract);
            AddAttributeToElement(xmlNode, "drawing", mPiece.DrawingIdentification);
            AddAttributeToElement(xmlNode, "part-number", mPiece.PieceIdentification);
            AddAttributeToElement(xmlNode, "position", mPiece.Mark);
            AddAttributeToElement(xmlNode, "material", mPiece.Grade);
            AddAttributeToElement(xmlNode, "count", mPiece.Quantity);
            AddAttributeToElement(xmlNode, "weightpm", mPiece.Weight);
            AddAttributeToElement(xmlNode, "surface", mPiece.Area);

            return xmlNode;
        }

        private XmlNode CreateCreatorNode()
        {
            XmlNode xmlNode = mXML.CreateElement("creator");
            AddAttributeToElement(xmlNode, "system", "LORVIVIA DSTVXML Convertor");
            // Takes the version of the assembly that contains this class, not of the program that
            // calls it.
            AddAttributeToElement(xmlNode, "release", GetType().Assembly.GetName().Version.ToString());
            AddAttributeToElement(xmlNode, "company", "LorviVia Software Ltd.");
            AddAttributeToElement(xmlNode, "user", Environment.UserName);

            return xmlNode;
        }

        private XmlNode CreateProjectNode()
        {
            XmlNode xmlNode = mXML.CreateElement("project");

            // Every other project attribute is passed null and so never written; the element
            // survives the data check only when Contract is non-empty.
            AddAttributeToElement(xmlNode, "order", mPiece.Contract);
            AddAttributeToElement(xmlNode, "orderer", null);
            AddAttributeToElement(xmlNode, "object", null);
            AddAttributeToElement(xmlNode, "project-director", null);
            AddAttributeToElement(xmlNode, "start-date", null);
            AddAttributeToElement(xmlNode, "end-date", null);
            AddAttributeToElement(xmlNode, "plotted-by", null);
            AddAttributeToElement(xmlNode, "plotted-on", null);
            AddAttributeToElement(xmlNode, "audited-by", null);
            AddAttributeToElement(xmlNode, "audited-at", null);

            return xmlNode;
        }

        private XmlNode CreateProfileOrPlateNode()
        {
            XmlNode xmlNode;
            // A plate stores Section.Depth as its width and WebThickness as its thickness; a
            // profile writes the full section dimensions instead.
            if (mPiece.IsAPlate())
            {
                //Add 'Plate' node to the workpiece' node
                xmlNode = mXML.CreateElement("plate");

                AddAttributeToElement(xmlNode, "name", mPiece.Section.StockSize);
                AddAttributeToElement(xmlNode, "length", mPiece.Length);
                AddAttributeToElement(xmlNode, "width", mPiece.Section.Depth);
                AddAttributeToElement(xmlNode, "thickness", mPiece.Section.WebThickness);
            }
            else
            {
                //Add 'Profile' node to the workpiece' node
                xmlNode = mXML.CreateElement("profile");

                AddAttributeToElement(xmlNode, "name", mPiece.Section.StockSize);
                string sShape = String.Empty;
                DstvUtility.ConvertToDSTVShapeCode(mPiece.Section.Shape, out sShape);
                AddAttributeToElement(xmlNode, "family", sShape);
                AddAttributeToElement(xmlNode, "length", mPiece.Length);
                // sawinglength is written only when the extended length differs from Length; the
                // null branch writes nothing.
                if (mPiece.CalculateExtendedLengths() != mPiece.Length)
                {
                    AddAttributeToElement(xmlNode, "sawinglength", mPiece.CalculateExtendedLengths());
                }
                else
                {
                    AddAttributeToElement(xmlNode, "sawinglength", null);
                }
                AddAttributeToElement(xmlNode, "height", mPiece.Section.Depth);
                AddAttributeToElement(xmlNode, "flange-height", mPiece.Section.Width);
                AddAttributeToElement(xmlNode, "flange-thickness", mPiece.Section.FlangeThickness);
                AddAttributeToElement(xmlNode, "web-thickness", mPiece.Section.WebThickness);
                AddAttributeToElement(xmlNode, "radius", mPiece.Section.RootRadius);
            }

            return xmlNode;
        }

        private XmlNode CreateGlobalNode()
        {
            return mXML.CreateElement("global");
        }

        private XmlNode CreateSurfaceTreatmentNode()
        {
            XmlNode xmlNode = mXML.CreateElement("st");

            XmlNode child = mXML.CreateElement("ptjob");
            AddAttributeToElement(child, "base", null);
            AddAttributeToElement(child, "top", null);
            AddElementToParent(xmlNode, child);

            child = mXML.CreateElement("dsjob");
            AddAttributeToElement(child, "type", null);
            AddElementToParent(xmlNode, child);

            child = mXML.CreateElement("cijob");
            AddAttributeToElement(child, "type", null);
            AddElementToParent(xmlNode, child);

            return xmlNode;
        }

        private XmlNode CreateToleranceNode()
        {
            XmlNode xmlNode = mXML.CreateElement("to");

            AddAttributeToElement(xmlNode, "min", null);
            AddAttributeToElement(xmlNode, "max", null);

            return xmlNode;
        }

        private XmlNode CreateMitresAndCutsNode()
        {
            // Returns an element with no children when all four mitres are zero, and the data
            // check then keeps it out of global.
            XmlNode xmlNode = mXML.CreateElement("mi");

            // Each non-zero mitre becomes its own pljob: the lead end gets end "l" and the trial
            // end "r"; flange values get level "b" and web values "f".
            if (mPiece.GetWorldDstvLeadMitreFlange() != 0)
            {
                XmlNode child = mXML.CreateElement("pljob");
                XmlNode grandChild = mXML.CreateElement("side");
                AddAttributeToElement(grandChild, "end", "l");
                AddElementToParent(child, grandChild);
                grandChild = mXML.CreateElement("mitre");
                AddAttributeToElement(grandChild, "a", mPiece.GetWorldDstvLeadMitreFlange());
                AddAttributeToElement(grandChild, "level", "b");
                AddElementToParent(child, grandChild);
                AddElementToParent(xmlNode, child);
            }

            if (mPiece.GetWorldDstvLeadMitreWeb() != 0)
            {
                XmlNode child = mXML.CreateElement("pljob");
                XmlNode grandChild = mXML.CreateElement("side");
                AddAttributeToElement(grandChild, "end", "l");
                AddElementToParent(child, grandChild);
                grandChild = mXML.CreateElement("mitre");
                AddAttributeToElement(grandChild, "a", mPiece.GetWorldDstvLeadMitreWeb());
                AddAttributeToElement(grandChild, "level", "f");
                AddElementToParent(child, grandChild);
                AddElementToParent(xmlNode, child);
            }

            if (mPiece.GetWorldDstvTrialMitreFlange() != 0)
            {
                XmlNode child = mXML.CreateElement("pljob");
                XmlNode grandChild = mXML.CreateElement("side");
                AddAttributeToElement(grandChild, "end", "r");
                AddElementToParent(child, grandChild);
                grandChild = mXML.CreateElement("mitre");
                AddAttributeToElement(grandChild, "a", mPiece.GetWorldDstvTrialMitreFlange());
                AddAttributeToElement(grandChild, "level", "b");
                AddElementToParent(child, grandChild);
                AddElementToParent(xmlNode, child);
            }

            if (mPiece.GetWorldDstvTrialMitreWeb() != 0)
            {
                XmlNode child = mXML.CreateElement("pljob");
                XmlNode grandChild = mXML.CreateElement("side");
                AddAttributeToElement(grandChild, "end", "r");
                AddElementToParent(child, grandChild);
                grandChild = mXML.CreateElement("mitre");
                AddAttributeToElement(grandChild, "a", mPiece.GetWorldDstvTrialMitreWeb());
                AddAttributeToElement(grandChild, "level", "f");
                AddElementToParent(child, grandChild);
                AddElementToParent(xmlNode, child);
            }

            return xmlNode;
        }

        private XmlNode CreateUserProfileNode()
        {
            return mXML.CreateElement("pr");
        }

        private XmlNode CreatePlaneDefinitionNode()
        {
            return mXML.CreateElement("pl");
        }

        /// <summary>
        /// Sorts each real hole into one of four face groups and builds one job element per hole.
        /// The branch order decides the job kind: slot, saw blade, countersunk drill, blind hole,
        /// plasma, then plain hole.
        /// </summary>
        private List<XmlNode> CreateHoleNodes()
        {
            List<XmlNode> holesLevel = new List<XmlNode>();
            XmlNode holesLevelO = null;
            XmlNode holesLevelV = null;
            XmlNode holesLevelU = null;
            XmlNode holesLevelH = null;
            XmlNode holejob;
            XmlNode holeBackupChildNode = null;
            XmlNode child;
            double dBackupDepth = 0.0;
            double dBackupHoleDiameter = 0.0;
            foreach (Hole hole in mPiece.HoleList)
            {
                if (!hole.IsVirtual) //Ignore virtual holes
                {
                    // Slot is tested first, so a slot with a depth or any tool type still becomes
                    // ohjob, and its Diameter goes into both diameter and height.
                    if (hole.IsSlot)
                    {
                        holejob = mXML.CreateElement("ohjob");
                        AddAttributeToElement(holejob, "diameter", hole.Diameter);
                        AddAttributeToElement(holejob, "depth", hole.Depth);
                        AddAttributeToElement(holejob, "angle", hole.SlotAngle);
                        AddAttributeToElement(holejob, "width", hole.SlotLength);
                        AddAttributeToElement(holejob, "height", hole.Diameter);
                        if (hole.ToolType == ToolType.Drill_End_Mill_Std_Radius || hole.ToolType == ToolType.End_Mill)
                        {
                            AddAttributeToElement(holejob, "type", "square");
                        }
                    }
                    else if (hole.ToolType == ToolType.Saw_Blade_Left || hole.ToolType == ToolType.Saw_Blade_Right)
                    {
                        holejob = mXML.CreateElement("stjob");
                        AddAttributeToElement(holejob, "diameter", hole.Diameter);
                        if (hole.ToolType == ToolType.Saw_Blade_Left)
                        {
                            AddAttributeToElement(holejob, "direction", "l");
                        }
                        else if (hole.ToolType == ToolType.Saw_Blade_Right)
                        {
                            AddAttributeToElement(holejob, "direction", "r");
                        }
                    }
                    else if (hole.ToolType == ToolType.Drill && hole.CounterSunkAngle > 0)
                    {
                        holejob = mXML.CreateElement("shjob");
                        AddAttributeToElement(holejob, "diameter", hole.HeadDiameter);
                        AddAttributeToElement(holejob, "depth", hole.Depth);
                        AddAttributeToElement(holejob, "angle", hole.CounterSunkAngle);
                    }
                    else if (hole.Depth != null && hole.Depth > 0)
                    {
                        holejob = mXML.CreateElement("bhjob");
                        AddAttributeToElement(holejob, "diameter", hole.Diameter);
                        AddAttributeToElement(holejob, "depth", hole.Depth);
                    }
                    else if (hole.ToolType == ToolType.Plasma)
                    {
                        // A plasma job carries no size, only the reference and vertex added below.
                        holejob = mXML.CreateElement("pmjob");
                    }
                    else
                    {
                        holejob = mXML.CreateElement("hljob");
                        AddAttributeToElement(holejob, "diameter", hole.Diameter);
                        if (hole.ToolType == ToolType.End_Mill)
                        {
                            AddAttributeToElement(holejob, "type", "square");
                        }
                        else if (hole.ToolType == ToolType.Drill)
                        {
                            // Only a plain Drill hole gets this extra blind-hole job. Its values
                            // come from the table below, and it is attached to a level group only
                            // after the hole job has one.
                            holeBackupChildNode = mXML.CreateElement("bhjob");
                            // Diameters are compared exactly, so 20.0 matches and 20.5 does not.
                            // Example: a 20 mm hole gets a blind hole 10.00 wide and 40.00 deep.
                            if (hole.Diameter == 10)
                            {
                                dBackupDepth = 18.00;
                                dBackupHoleDiameter = 4.00;
                            }
                            else if (hole.Diameter == 12)
                            {
                                dBackupDepth = 22.00;
                                dBackupHoleDiameter = 5.00;
                            }
                            else if (hole.Diameter == 14)
                            {
                                dBackupDepth = 28.00;
                                dBackupHoleDiameter = 7.00;
                            }
                            else if (hole.Diameter == 16)
                            {
                                dBackupDepth = 32.00;
                                dBackupHoleDiameter = 8.00;
                            }
                            else if (hole.Diameter == 18)
                            {
                                dBackupDepth = 36.00;
                                dBackupHoleDiameter = 9.00;
                            }
                            else if (hole.Diameter == 20)
                            {
                                dBackupDepth = 40.00;
                                dBackupHoleDiameter = 10.00;
                            }
                            else if (hole.Diameter == 22)
                            {
                                dBackupDepth = 46.00;
                                dBackupHoleDiameter = 12.00;
                            }
                            else if (hole.Diameter == 24)
                            {
                                dBackupDepth = 50.00;
                                dBackupHoleDiameter = 13.00;
                            }
                            else if (hole.Diameter == 26)
                            {
                                dBackupDepth = 56.00;
                                dBackupHoleDiameter = 15.00;
                            }
                            else if (hole.Diameter == 30)
                            {
                                dBackupDepth = 62.00;
                                dBackupHoleDiameter = 16.00;
                            }
                            else if (hole.Diameter == 33)
                            {
                                dBackupDepth = 69.00;
                                dBackupHoleDiameter = 18.00;
                            }
                            else if (hole.Diameter == 39)
                            {
                                dBackupDepth = 82.00;
                                dBackupHoleDiameter = 21.50;
                            }
                            else
                            {
                                // Any drill diameter not in the table clears the node, so that
                                // hole gets no extra job.
                                holeBackupChildNode = null;
                            }
                            if (holeBackupChildNode != null)
                            {
                                AddAttributeToElement(holeBackupChildNode, "diameter", dBackupHoleDiameter);
                                AddAttributeToElement(holeBackupChildNode, "depth", dBackupDepth);
                            }
                        }
                    }
                    // An explicit dimension reference on the hole wins; otherwise the reference
                    // comes from face and shape. An empty code means no reference attribute is
                    // written.
                    AddAttributeToElement(holejob, "reference", hole.DimReference != null ? DSTVReferenceCode(hole.DimReference) : DSTVReferenceCode(hole.Face, mPiece.Section.Shape, ReferenceType.Hole));
                    child = mXML.CreateElement("vertex");
                    AddAttributeToElement(child, "x", hole.X);
                    AddAttributeToElement(child, "y", hole.Y);
                    // The vertex is appended without the data check; it is also cloned later for
                    // the extra job.
                    AddElementToParent(holejob, child, false);

                    // Each face group is created the first time a hole on that face appears and is
                    // then reused. The group is added to the list once per hole, and appending a
                    // node that is already a child moves it, so the parent ends up with each group
                    // once.
                    switch (hole.Face)
                    {
                        case Face.Front:
                            if (holesLevelO == null)
                            {
                                holesLevelO = mXML.CreateElement("hl");
                                AddAttributeToElement(holesLevelO, "level", "o");
                            }
                            AddElementToParent(holesLevelO, holejob);
                            holesLevel.Add(holesLevelO);
                            break;
                        case Face.Back:
                            if (holesLevelH == null)
                            {
                                holesLevelH = mXML.CreateElement("hl");
                                AddAttributeToElement(holesLevelH, "level", "h");
                            }
                            AddElementToParent(holesLevelH, holejob);
                            holesLevel.Add(holesLevelH);
                            break;
                        case Face.Near:
                            if (holesLevelV == null)
                            {
                                holesLevelV = mXML.CreateElement("hl");
                                AddAttributeToElement(holesLevelV, "level", "v");
                            }
                            AddElementToParent(holesLevelV, holejob);
                            holesLevel.Add(holesLevelV);
                            break;
                        case Face.Far:
                            if (holesLevelU == null)
                            {
                                holesLevelU = mXML.CreateElement("hl");
                                AddAttributeToElement(holesLevelU, "level", "u");
                            }
                            AddElementToParent(holesLevelU, holejob);
                            holesLevel.Add(holesLevelU);
                            break;
                        // A hole on Face.None gets a job element but no group, so it never reaches
                        // the document.
                        case Face.None:
                            break;
                    }
                    
                    // holeBackupChildNode was set for this hole only, because it is cleared after
                    // each use.
                    if (holeBackupChildNode != null)
                    {
                        // The extra job copies the reference from the hole job, which must already
                        // be set. A Face.None hole has no level group (holejob.ParentNode is
                        // null), so it gets no extra job either.
                        if (holejob.ParentNode != null)
                        {
                            holeBackupChildNode.Attributes.Append(mXML.CreateAttribute("reference")).Value = holejob.Attributes["reference"].Value;
                            AddElementToParent(holeBackupChildNode, child.Clone(), false);
                            AddElementToParent(holejob.ParentNode, holeBackupChildNode);
                        }
                        // Cleared even when the job had no parent, so the next hole starts without
                        // a pending extra job.
                        holeBackupChildNode = null;
                    }
                }
            }
            return holesLevel;
        }

        /// <summary>
        /// Builds one outline group per profile that has features, converting its curve into DSTV
        /// contour points through the post-processor and then writing vertices, notches, fillets
        /// and chamfers.
        /// </summary>
        private List<XmlNode> CreateContourNodes()
        {
            List<XmlNode> profilesLevel = new List<XmlNode>();
            foreach (Profile profile in mPiece.Profiles)
            {
                if (profile.HasProfileFeaturesCheckBevels())
                {
                    XmlNode level = mXML.CreateElement("ol");
                    // Face.None gives an empty level code, so the level attribute is left out.
                    AddAttributeToElement(level, "level", DSTVLevelCode(profile.Face));
                    XmlNode contourNode = mXML.CreateElement("cojob");

                    // needed if per point referenced
                    AC.StruCam.DimensionReference reference = profile.ProfilePoints[0].DstvDimensionalReference.HasValue ? profile.ProfilePoints[0].DstvDimensionalReference.Value : AC.StruCam.DimensionReference.Flange;

                    //Add 'reference' attribute
                    AddAttributeToElement(contourNode, "reference", profile.ProfilePoints[0].DstvDimensionalReference != null ? DSTVReferenceCode(profile.ProfilePoints[0].DstvDimensionalReference) : DSTVReferenceCode(profile.Face, mPiece.Section.Shape, ReferenceType.Contour));

                    // FlangeBevel profiles get no location attribute.
                    switch (profile.ProfileTypeSetting)
                    {
                        case AC.StruCam.Profile.ProfileType.External:
                            AddAttributeToElement(contourNode, "location", "outer");
                            break;
                        case AC.StruCam.Profile.ProfileType.Internal:
                            AddAttributeToElement(contourNode, "location", "inner");
                            break;
                        case AC.StruCam.Profile.ProfileType.FlangeBevel:
                            break;
                    }

                    AddElementToParent(level, contourNode);

                    // The same fixed notch settings are used for every contour; the processor
                    // fills contour.ContourPoints, which the loop below reads.
                    CamDstvPostProcessor camProcessor = new CamDstvPostProcessor();
                    ParDstv processorSettings = new ParDstv();
                    processorSettings.DstvNotchVersion = ParDstv.NotchVersion.Taylored;
                    processorSettings.MinimumAngleForNotches = 90;
                    processorSettings.MaximumAngleForNotches = 90;
                    DstvContour contour = new DstvContour();
                    camProcessor.ProcessContourCompositeCurve(processorSettings, profile, reference, profile.Face, contour);

                    DstvContourPoint dstvContourPoint = null;
                    // Bevel data is looked up by exact X and Y equality between the processor
                    // output and the profile points, and the first matching point with bevel data
                    // wins.
                    for (int i = 0; i < contour.ContourPoints.Count; i++)
                    {
                        dstvContourPoint = contour.ContourPoints[i];
                        if (i < contour.ContourPoints.Count - 1)
                        {
                            foreach (ProfilePoint point in profile.ProfilePoints)
                            {
                                if (point.HasBevelData && point.X == dstvContourPoint.X && point.Y == dstvContourPoint.Y)
                                {
                                    dstvContourPoint.WeldPrepAngle1 = point.FirstBevel.X;
                                    dstvContourPoint.WeldPrepHeight1 = point.FirstBevel.Y;
                                    dstvContourPoint.WeldPrepAngle2 = point.SecondBevel.X;
                                    dstvContourPoint.WeldPrepHeight2 = point.SecondBevel.Y;
                                    break;
                                }
                            }
                        }
                        else
                        {
                            // The final contour point always gets zero weld prep, so no chamfer
                            // segment follows it.
                            dstvContourPoint.WeldPrepAngle1 = 0;
                            dstvContourPoint.WeldPrepHeight1 = 0;
                            dstvContourPoint.WeldPrepAngle2 = 0;
                            dstvContourPoint.WeldPrepHeight2 = 0;
                        }

                        // Tapered notches always write r, and square notches write r only when it
                        // is non-zero. Neither kind gets fillet or chamfer segments.
                        switch (dstvContourPoint.Notch)
                        {
                            case AC.DSTV.DstvUtility.NotchType.Tapered:
                                XmlNode child = mXML.CreateElement("notch");
                                AddAttributeToElement(child, "x", dstvContourPoint.X);
                                AddAttributeToElement(child, "y", dstvContourPoint.Y);
                                AddAttributeToElement(child, "r", dstvContourPoint.Radius);
                                AddAttributeToElement(child, "type", "t");
                                AddElementToParent(contourNode, child);
                                break;
                            case AC.DSTV.DstvUtility.NotchType.Square:
                                child = mXML.CreateElement("notch");
                                AddAttributeToElement(child, "x", dstvContourPoint.X);
                                AddAttributeToElement(child, "y", dstvContourPoint.Y);
                                if (dstvContourPoint.Radius != 0)
                                {
                                    AddAttributeToElement(child, "r", dstvContourPoint.Radius);
                                }
                                AddAttributeToElement(child, "type", "r");
                                AddElementToParent(contourNode, child);
                                break;
                            case AC.DSTV.DstvUtility.NotchType.None:
                                XmlNode vertex = mXML.CreateElement("vertex");
                                AddAttributeToElement(vertex, "x", dstvContourPoint.X);
                                AddAttributeToElement(vertex, "y", dstvContourPoint.Y);
                                AddElementToParent(contourNode, vertex);
                                // Fillet and the two chamfers each go into their own segment
                                // element after the vertex, in this order.
                                if (dstvContourPoint.Radius != 0)
                                {
                                    XmlNode segment = mXML.CreateElement("segment");
                                    AddElementToParent(contourNode, segment, false);
                                    XmlNode fillet = mXML.CreateElement("fillet");
                                    AddAttributeToElement(fillet, "r", dstvContourPoint.Radius);
                                    AddElementToParent(segment, fillet);
                                }

                                if (dstvContourPoint.WeldPrepAngle1 != 0)
                                {
                                    XmlNode segment = mXML.CreateElement("segment");
                                    AddElementToParent(contourNode, segment, false);
                                    XmlNode chamfer = mXML.CreateElement("chamfer");
                                    AddAttributeToElement(chamfer, "y", dstvContourPoint.WeldPrepHeight1);
                                    AddAttributeToElement(chamfer, "phi", dstvContourPoint.WeldPrepAngle1);
                                    AddElementToParent(segment, chamfer);
                                }
                                if (dstvContourPoint.WeldPrepAngle2 != 0)
                                {
                                    XmlNode segment = mXML.CreateElement("segment");
                                    AddElementToParent(contourNode, segment, false);
                                    XmlNode chamfer = mXML.CreateElement("chamfer");
                                    AddAttributeToElement(chamfer, "y", dstvContourPoint.WeldPrepHeight2);
                                    AddAttributeToElement(chamfer, "phi", dstvContourPoint.WeldPrepAngle2);
                                    AddElementToParent(segment, chamfer);
                                }

                                break;
                        }
                    }
                    profilesLevel.Add(level);
                }
            }
            return profilesLevel;
        }

        private XmlNode CreateBendedPartsNode()
        {
            return mXML.CreateElement("ca");
        }

        private List<XmlNode> CreateCamberNodes()
        {
            return new List<XmlNode>();
        }

        /// <summary>
        /// Fittings that carry profiles become scribe groups, one cojob per profile and one vertex
        /// per point. The cojob is appended unchecked, so a profile without points still yields an
        /// empty cojob.
        /// </summary>
        private List<XmlNode> CreateScribeNodes()
        {
            List<XmlNode> scribeNodes = new List<XmlNode>();
            XmlNode pm, cojob, vertex;
            foreach (Fitting fitting in mPiece.Fittings.Where(x => x.Profiles.Count > 0))
            {
                pm = mXML.CreateElement("pm");
                AddAttributeToElement(pm, "level", DSTVLevelCode(fitting.Face));
                foreach (Profile profile in fitting.Profiles)
                {
                    cojob = mXML.CreateElement("cojob");
                    AddElementToParent(pm, cojob, false);
                    foreach (ProfilePoint pp in profile.ProfilePoints)
                    {
                        vertex = mXML.CreateElement("vertex");
                        AddAttributeToElement(vertex, "x", pp.X);
                        AddAttributeToElement(vertex, "y", pp.Y);
                        AddElementToParent(cojob, vertex);
                    }
                }
                scribeNodes.Add(pm);
            }
            return scribeNodes;
        }

        /// <summary>
        /// Builds text groups from fittings without profiles, and then one fixed-text group for
        /// each stamp hole; this order makes the first sijob in the document belong to a fitting
        /// when any exists.
        /// </summary>
        private List<XmlNode> CreateTextNodes()
        {
            List<XmlNode> textNodes = new List<XmlNode>();
            XmlNode si, sijob, vertex;
            foreach (Fitting fitting in mPiece.Fittings.Where(x => x.Profiles.Count == 0))
            {
                si = mXML.CreateElement("si");
                AddAttributeToElement(si, "level", DSTVLevelCode(fitting.Face));
                sijob = mXML.CreateElement("sijob");
                AddAttributeToElement(sijob, "text-height", fitting.Height);
                AddAttributeToElement(sijob, "text", fitting.MarkName);
                // An angle of zero is left out rather than written as "0".
                if (fitting.Angle != 0)
                {
                    AddAttributeToElement(sijob, "angle", fitting.Angle);                    
                }
                // Passing null without allowing empty attributes means trans is never written.
                AddAttributeToElement(sijob, "trans", null);
                AddAttributeToElement(sijob, "reference", fitting.DstvDimensionalReference != null ? DSTVReferenceCode(fitting.DstvDimensionalReference) : DSTVReferenceCode(fitting.Face, mPiece.Section.Shape, ReferenceType.Text));
                AddElementToParent(si, sijob);
                vertex = mXML.CreateElement("vertex");
                AddAttributeToElement(vertex, "x", fitting.X);
                AddAttributeToElement(vertex, "y", fitting.Y);
                AddElementToParent(sijob, vertex);
                textNodes.Add(si);
            }

            // Stamp holes always go on level "o" with reference "s", a fixed height of 5 and fixed
            // text, whatever their own face.
            foreach (Hole hole in mPiece.HoleList.Where(x => x.IsStamp))
            {
                si = mXML.CreateElement("si");
                AddAttributeToElement(si, "level", "o");
                sijob = mXML.CreateElement("sijob");
                AddAttributeToElement(sijob, "text-height", "5");
                AddAttributeToElement(sijob, "text", "StruCAD Stamp");
                AddAttributeToElement(sijob, "reference", "s");
                AddElementToParent(si, sijob);
                vertex = mXML.CreateElement("vertex");
                AddAttributeToElement(vertex, "x", hole.X);
                AddAttributeToElement(vertex, "y", hole.Y);
                AddElementToParent(sijob, vertex);
                textNodes.Add(si);
            }

            return textNodes;
        }

        /// <summary>
        /// Copies every line of the source file into its own element and records editable values
        /// found in those lines as DataLocation children. The location of each value is the
        /// zero-based line index.
        /// </summary>
        private XmlNode CreateOriginalFileNode()
        {
            mModifiableAttributes = new List<StruMISAttribute>();
            XmlNode originalFileNode, dataNode, child;
            List<XmlNode> dataNodes = new List<XmlNode>();

            byte[] b;
            ASCIIEncoding ascii = new ASCIIEncoding();
            int fileLineCount = 0;
            int dataLineCount = 0;
            AttributeSearch stampSearching = AttributeSearch.False;
            List<StruMISAttribute> modifiableAttributes = new List<StruMISAttribute>();

            originalFileNode = mXML.CreateElement("OriginalFile");
            // The enum value is written by its name, which LoadXMLFile and LoadXML parse back.
            AddAttributeToElement(originalFileNode, "type", mCAMFormat);

            string[] lines = File.ReadAllLines(mFileName);
            foreach(string line in lines)
            {
                // Each line element is named after the format, which is how
                // UpdateAllModifiableAttributes later finds the lines again by index.
                dataNode = mXML.CreateElement(mCAMFormat.ToString());
                // The counters and the search state are passed by reference so that
                // DetectModifiableData carries them from line to line.
                modifiableAttributes = DetectModifiableData(line, fileLineCount, ref dataLineCount, ref stampSearching);
                if (modifiableAttributes.Count > 0)
                {
                    // Values that trimmed to empty get no DataLocation.
                    foreach (StruMISAttribute s in modifiableAttributes.Where(x => x.Data != String.Empty))
                    {
                        child = mXML.CreateElement("DataLocation");
                        AddAttributeToElement(child, "location", s.Location);
                        AddAttributeToElement(child, "type", s.Type);
                        AddAttributeToElement(child, "data", s.Data);
                        AddElementToParent(originalFileNode, child);
                    }
                }
                //Blank out control characters other than tab, line feed and carriage return.
                b = ascii.GetBytes(line);
                for (int j = 0; j < b.Length; j++)
                {
                    // Bytes 9, 10 and 13 are kept; every other byte below 32 becomes a space.
                    if (b[j] < 32 && b[j] != 9 && b[j] != 10 && b[j] != 13)
                    {
                        b[j] = 32;
                    }
                }
                fileLineCount++;
                // Blanked control bytes, and non-ASCII characters turned into '?' by ASCIIEncoding,
                // change the stored line. The XML writer escapes "&" itself. The flag keeps an
                // empty line as an empty attribute.
                AddAttributeToElement(dataNode, "line", ascii.GetString(b), true);
                dataNodes.Add(dataNode);
            }
            // Added after the loop and unchecked, so all DataLocation children come before the
            // line elements, and every file line keeps an element, blank ones included.
            AddElementsToParent(originalFileNode, dataNodes, false);

            return originalFileNode;
        }

        /// <summary>
        /// Maps a line's position among data lines to an attribute type. dataLineCount moves
        /// forward only on lines that count, so comment lines in a DSTV file do not shift the
        /// header positions.
        /// </summary>
        private List<StruMISAttribute> DetectModifiableData(string line, int fileLineCount, ref int dataLineCount, ref AttributeSearch stampSearching)
        {
            List<StruMISAttribute> modifiable = new List<StruMISAttribute>();
            switch (mCAMFormat)
            {
                case CAMFormat.DSTV:
                    // DSTV lines starting with "**" are neither parsed nor counted.
                    if (!line.StartsWith("**"))
                    {
                        switch (dataLineCount)
                        {
                            case 1:
                                modifiable.Add(new StruMISAttribute(StruMISAttribute.AttributeType.ContractName, fileLineCount, line.Trim()));
                                break;
                            case 2:
                                modifiable.Add(new StruMISAttribute(StruMISAttribute.AttributeType.Drawing, fileLineCount, line.Trim()));
                                break;
                            case 3:
                                modifiable.Add(new StruMISAttribute(StruMISAttribute.AttributeType.Mark, fileLineCount, line.Trim()));
                                break;
                            case 4:
                                modifiable.Add(new StruMISAttribute(StruMISAttribute.AttributeType.MarkItem, fileLineCount, line.Trim()));
                                break;
                            case 5:
                                modifiable.Add(new StruMISAttribute(StruMISAttribute.AttributeType.Grade, fileLineCount, line.Trim()));
                                break;
                            case 6:
                                modifiable.Add(new StruMISAttribute(StruMISAttribute.AttributeType.Quantity, fileLineCount, line.Trim()));
                                break;
                            case 7:
                                modifiable.Add(new StruMISAttribute(StruMISAttribute.AttributeType.ItemName, fileLineCount, line.Trim()));
                                break;
                            default:
                                // The SI check runs after the parse, so the SI line itself is
                                // never parsed; only the next counted line is, and only for the
                                // first SI block.
                                if (stampSearching == AttributeSearch.True)
                                {
                                    // For "12.5 40 0 10 MARK" the numbers are 12.5, 40, 0 and 10:
                                    // X is "12.5", Y is "40", and the text is what follows the
                                    // fourth number, "MARK". With three numbers or fewer nothing
                                    // is recorded, but the search still ends.
                                    MatchCollection matches = Regex.Matches(line.Trim(), @"(-?\d+\.?\d*|\.\d+)");
                                    if (matches.Count > 3)
                                    {
                                        modifiable.Add(new StruMISAttribute(StruMISAttribute.AttributeType.ScribeXLocation, fileLineCount, matches[0].Value));
                                        modifiable.Add(new StruMISAttribute(StruMISAttribute.AttributeType.ScribeYLocation, fileLineCount, matches[1].Value));
                                        modifiable.Add(new StruMISAttribute(StruMISAttribute.AttributeType.ScribeText, fileLineCount, line.Trim().Substring(matches[3].Index + matches[3].Length).Trim()));
                                    }
                                    stampSearching = AttributeSearch.Complete;
                                }
                                if (line.StartsWith("SI") && stampSearching != AttributeSearch.Complete)
                                {
                                    stampSearching = AttributeSearch.True;
                                }
                                break;
                        }
                        dataLineCount++;
                    }
                    break;
                case CAMFormat.CAMv11:
                case CAMFormat.CAMv12:
                    // CAM files count every line, with no comment skipping, so the values sit at
                    // fixed line indexes 0, 6, 8 and 10.
                    switch (dataLineCount)
                    {
                        case 0:
                            // Each value is the first space-separated token after its label, so
                            // "Contract : C100 Revision : 2 Mark : B1" yields C100, 2 and B1. A
                            // space right after a label yields an empty token, which is not
                            // recorded.
                            modifiable.Add(new StruMISAttribute(StruMISAttribute.AttributeType.ContractName, fileLineCount, line.Substring(line.IndexOf("Contract : ") + "Contract : ".Length).Split(new Char[] { ' ' })[0].Trim()));
                            modifiable.Add(new StruMISAttribute(StruMISAttribute.AttributeType.Drawing, fileLineCount, line.Substring(line.IndexOf("Revision : ") + "Revision : ".Length).Split(new Char[] { ' ' })[0].Trim()));
                            modifiable.Add(new StruMISAttribute(StruMISAttribute.AttributeType.Mark, fileLineCount, line.Substring(line.IndexOf("Mark : ") + "Mark : ".Length).Split(new Char[] { ' ' })[0].Trim()));
                            break;
                        case 6:
                            modifiable.Add(new StruMISAttribute(StruMISAttribute.AttributeType.Quantity, fileLineCount, line.Trim()));
                            break;
                        case 8:
                            modifiable.Add(new StruMISAttribute(StruMISAttribute.AttributeType.ItemName, fileLineCount, line.Trim()));
                            break;
                        case 10:
                            modifiable.Add(new StruMISAttribute(StruMISAttribute.AttributeType.Grade, fileLineCount, line.Trim()));
                            break;
                        default:
                            // The line after the first line containing "X-ABS" is checked once;
                            // only its X value is recorded, and only when the second field is "s".
                            // v11 splits on spaces and v12 on commas. A line with fewer than two
                            // fields records nothing.
                            if (stampSearching == AttributeSearch.True)
                            {
                                // Example: "125.0 s 30" in v11, or "125.0,s,30" in v12, records
                                // "125.0" as the X location.
                                if (mCAMFormat == CAMFormat.CAMv11 && line.Split(new Char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries).ElementAtOrDefault(1) == "s")
                                {
                                    modifiable.Add(new StruMISAttribute(StruMISAttribute.AttributeType.ScribeXLocation, fileLineCount, line.Split(new Char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries)[0].Trim()));
                                }
                                else if (mCAMFormat == CAMFormat.CAMv12 && line.Split(new Char[] { ',' }, StringSplitOptions.RemoveEmptyEntries).ElementAtOrDefault(1) == "s")
                                {
                                    modifiable.Add(new StruMISAttribute(StruMISAttribute.AttributeType.ScribeXLocation, fileLineCount, line.Split(new Char[] { ',' }, StringSplitOptions.RemoveEmptyEntries)[0].Trim()));
                                }
                                stampSearching = AttributeSearch.Complete;
                            }
                            if (line.Contains("X-ABS") && stampSearching != AttributeSearch.Complete)
                            {
                                stampSearching = AttributeSearch.True;
                            }
                            break;
                    }
                    dataLineCount++;
                    break;
                case CAMFormat.Unknown:
                    //Do nothing.
                    break;
            }
            return modifiable;
        }

        private void AddAttributeToElement(XmlNode parentNode, string attributeName, object value)
        {
            AddAttributeToElement(parentNode, attributeName, value, false);
        }

        /// <summary>
        /// With allowEmptyAttribute false, null and empty strings write nothing, which is how
        /// optional values are left out throughout.
        /// </summary>
        private void AddAttributeToElement(XmlNode parentNode, string attributeName, object value, bool allowEmptyAttribute)
        {
            //Add an attribute with a value
            if (value != null && value as string != String.Empty)
            {
                if (value is double)
                {
                    // A boxed nullable double that has a value also arrives here as a double and
                    // gets the fixed decimal point.
                    parentNode.Attributes.Append(mXML.CreateAttribute(attributeName)).Value = ((double)value).ToString(englishNFI);
                }
                else
                {
                    // Everything else uses its own ToString under the current culture; enums give
                    // their member name.
                    parentNode.Attributes.Append(mXML.CreateAttribute(attributeName)).Value = value.ToString();
                }
            }
            else if (allowEmptyAttribute)
            {
                parentNode.Attributes.Append(mXML.CreateAttribute(attributeName)).Value = String.Empty;
            }
        }

        private void AddElementToParent(XmlNode parentNode, object elementToAdd)
        {
            AddElementToParent(parentNode, elementToAdd, true);
        }

        private void AddElementsToParent(XmlNode parentNode, List<XmlNode> elementsToAdd)
        {
            AddElementsToParent(parentNode, elementsToAdd, true);
        }

        /// <summary>
        /// Anything that is not an XmlNode, including null, is ignored. With the check on, a node
        /// is appended only when CheckElementForData finds content, and that check may remove empty
        /// descendants first.
        /// </summary>
        private void AddElementToParent(XmlNode parentNode, object elementToAdd, bool checkElementForData)
        {
            if (elementToAdd != null)
            {
                if (elementToAdd is XmlNode)
                {
                    if (checkElementForData)
                    {
                        if (CheckElementForData((XmlNode)elementToAdd))
                        {
                            parentNode.AppendChild((XmlNode)elementToAdd);
                        }
                    }
                    else
                    {
                        parentNode.AppendChild((XmlNode)elementToAdd);
                    }
                }
            }
        }

        private void AddElementsToParent(XmlNode parentNode, List<XmlNode> elementsToAdd, bool checkElementsForData)
        {
            foreach (object element in elementsToAdd)
            {
                AddElementToParent(parentNode, element, checkElementsForData);
            }
        }

        /// <summary>
        /// A node counts as holding data when it has any attribute, or any child that holds data. A
        /// child with neither is removed from its parent, so an element whose children all carry
        /// attributes is kept whole.
        /// </summary>
        private bool CheckElementForData(XmlNode node)
        {
            bool containsData = false;
            if (node.ChildNodes.Count > 0)
            {
                foreach (XmlNode n in node.ChildNodes)
                {
                    if (!CheckElementForData(n))
                    {
                        node.RemoveChild(n);
                    }
                    else
                    {
                        containsData = true;
                    }
                }
                // Checked only when the node has children, so it never applies to a childless
                // node.
                if (node.Value != null)
                {
                    containsData = true;
                }
            }
            if (node.Attributes.Count > 0)
            {
                containsData = true;
            }
            return containsData;
        }

        /// <summary>
        /// Face.None yields an empty string, which makes the callers' level attribute disappear.
        /// </summary>
        private string DSTVLevelCode(Face face)
        {
            string sLevel = String.Empty;
            switch (face)
            {
                case Face.Front:
                    sLevel = "o";
                    break;
                case Face.Back:
                    sLevel = "h";
                    break;
                case Face.Near:
                    sLevel = "v";
                    break;
                case Face.Far:
                    sLevel = "u";
                    break;
                case Face.None:
                    break;
            }
            return sLevel;
        }

        /// <summary>
        /// Inner and Flange share "u". A null reference or any other value yields an empty string,
        /// so no reference attribute is written.
        /// </summary>
        private string DSTVReferenceCode(DimensionReference? dimensionReference)
        {
            string sReference = String.Empty;
            if (dimensionReference == DimensionReference.Outer)
            {
                sReference = "o";
            }
            else if (dimensionReference == DimensionReference.Spine)
            {
                sReference = "s";
            }
            else if (dimensionReference == DimensionReference.Inner || dimensionReference == DimensionReference.Flange)
            {
                sReference = "u";
            }
            else
            {
                sReference = "";
            }

            return sReference;
        }

        /// <summary>
        /// Converts the section shape to a DSTV shape code and looks up a reference by face and
        /// element kind. Shape codes not listed and Face.None keep the Flange default, which
        /// becomes "u".
        /// </summary>
        private string DSTVReferenceCode(Face face, string shape, ReferenceType type)
        {
            DimensionReference dimensionReference = DimensionReference.Flange;
            string shapeCode = String.Empty;
            DstvUtility.ConvertToDSTVShapeCode(shape, out shapeCode);
            switch (type)
            {
                case ReferenceType.Hole:
                case ReferenceType.Text:
                    // Example: a hole on the Near face of a "U" shape gets Spine, written as "s";
                    // on the Front face it gets Outer, "o".
                    switch (shapeCode)
                    {
                        case "I":
                            if (face == Face.Near || face == Face.Back)
                            {
                                dimensionReference = DimensionReference.Outer;
                            }
                            if (face == Face.Front || face == Face.Far)
                            {
                                dimensionReference = DimensionReference.Inner;
                            }
                            break;
                        case "L":
                        case "B":
                        case "RO":
                        case "T":
                        case "SO":
                            if (face == Face.Near || face == Face.Back)
                            {
                                dimensionReference = DimensionReference.Outer;
                            }
                            if (face == Face.Front || face == Face.Far)
                            {
                                dimensionReference = DimensionReference.Outer;
                            }
                            break;
                        case "U":
                        case "C":
                            if (face == Face.Near || face == Face.Back)
                            {
                                dimensionReference = DimensionReference.Spine;
                            }
                            if (face == Face.Front || face == Face.Far)
                            {
                                dimensionReference = DimensionReference.Outer;
                            }
                            break;
                        case "M":
                            if (face == Face.Near || face == Face.Back)
                            {
                                dimensionReference = DimensionReference.Spine;
                            }
                            if (face == Face.Front || face == Face.Far)
                            {
                                dimensionReference = DimensionReference.Spine;
                            }
                            break;
                    }
                    break;
                // Contours use a separate table: most listed shapes give Inner ("u"), "RO" gives
                // Spine ("s"), and "I" depends on the face.
                case ReferenceType.Contour:
                    switch (shapeCode)
                    {
                        case "I":
                            if (face == Face.Near || face == Face.Back)
                            {
                                dimensionReference = DimensionReference.Inner;
                            }
                            if (face == Face.Front || face == Face.Far)
                            {
                                dimensionReference = DimensionReference.Spine;
                            }
                            break;
                        case "L":
                        case "U":
                        case "M":
                        case "B":
                        case "C":
                        case "T":
                        case "SO":
                            if (face == Face.Near || face == Face.Back)
                            {
                                dimensionReference = DimensionReference.Inner;
                            }
                            if (face == Face.Front || face == Face.Far)
                            {
                                dimensionReference = DimensionReference.Inner;
                            }
                            break;
                        case "RO":
                            if (face == Face.Near || face == Face.Back)
                            {
                                dimensionReference = DimensionReference.Spine;
                            }
                            if (face == Face.Front || face == Face.Far)
                            {
                                dimensionReference = DimensionReference.Spine;
                            }
                            break;
                    }
                    break;
            }
            return DSTVReferenceCode(dimensionReference);
        }

        /// <summary>
        /// Also stores the list in mModifiableAttributes, replacing what was there, and returns an
        /// empty list when there is no document.
        /// </summary>
        public List<StruMISAttribute> GetAllModifiableAttributes()
        {
            mModifiableAttributes = new List<StruMISAttribute>();
            if (mXML != null)
            {
                mModifiableAttributes = GetCurrentModifiableAttributes();
            }
            return mModifiableAttributes;
        }

        /// <summary>
        /// Reads DataLocation records back from a converted copy of mXML and skips empty data. It
        /// throws when a record lacks an attribute, has a type name outside the enum, or has a
        /// non-numeric location.
        /// </summary>
        private List<StruMISAttribute> GetCurrentModifiableAttributes()
        {
            return
                XMLDocumentToXDocument(mXML).Descendants("DataLocation").Where(

                    e => e.Attribute("data").Value.Length > 0).Select(

                        e => new StruMISAttribute(

                            (StruMISAttribute.AttributeType)Enum.Parse(typeof(StruMISAttribute.AttributeType), e.Attribute("type").Value), 
                            int.Parse(e.Attribute("location").Value), 
                            e.Attribute("data").Value)).ToList();
        }

        /// <summary>
        /// Works on an XDocument copy and swaps it in at the end. It catches nothing, so an
        /// exception reaches the caller and leaves mXML as it was.
        /// </summary>
        public void UpdateAllModifiableAttributes(List<StruMISAttribute> updatedModifiableAttributes)
        {
            List<StruMISAttribute> modifiableAttributes = new List<StruMISAttribute>();
            XDocument xml = XMLDocumentToXDocument(mXML);
            List<XElement> lines = new List<XElement>();
            // With no updates or an Unknown format nothing is changed, but mXML is still rebuilt
            // as a new object below.
            if (mXML != null && updatedModifiableAttributes.Count > 0 && mCAMFormat != CAMFormat.Unknown)
            {
                modifiableAttributes = GetCurrentModifiableAttributes();
                lines = xml.Descendants(mCAMFormat.ToString()).ToList();
                // Inner join on type and location, so updates with no matching record are dropped.
                // Each result keeps the current data as the text to find and the update's data as
                // the replacement.
                List<StruMISAttribute> finishedAttributes = 
                    modifiableAttributes.Join(
                        updatedModifiableAttributes, 
                        current => 
                            new { current.Type, current.Location }, 
                        updated => 
                            new { updated.Type, updated.Location }, 
                            (current, updated) => 
                                new StruMISAttribute(current.Type, current.Location, current.Data, updated.Data)).ToList();
                int dataIndex;
                foreach (StruMISAttribute attribute in finishedAttributes)
                {
                    switch (attribute.Type)
                    {
                        case StruMISAttribute.AttributeType.ContractName:
                            // Each summary value is written only on the first matching element and
                            // only when that attribute already exists, since an omitted attribute
                            // is not created here.
                            if (xml.Descendants("workpiece").FirstOrDefault() != null && xml.Descendants("workpiece").FirstOrDefault().Attribute("order") != null)
                            {
                                xml.Descendants("workpiece").First().Attribute("order").Value = attribute.NewData;
                            }
                            break;
                        case StruMISAttribute.AttributeType.Quantity:
                            if (xml.Descendants("workpiece").FirstOrDefault() != null && xml.Descendants("workpiece").FirstOrDefault().Attribute("count") != null)
                            {
                                xml.Descendants("workpiece").First().Attribute("count").Value = attribute.NewData;
                            }
                            break;
                        case StruMISAttribute.AttributeType.ItemName:
                            // ItemName edits the plate name when any plate exists, and otherwise
                            // the profile name.
                            if (xml.Descendants("plate").Count() > 0)
                            {

                                if (xml.Descendants("plate").FirstOrDefault() != null && xml.Descendants("plate").FirstOrDefault().Attribute("name") != null)
                                {
                                    xml.Descendants("plate").First().Attribute("name").Value = attribute.NewData;
                                }
                            }
                            else
                            {
                                if (xml.Descendants("profile").FirstOrDefault() != null && xml.Descendants("profile").FirstOrDefault().Attribute("name") != null)
                                {
                                    xml.Descendants("profile").First().Attribute("name").Value = attribute.NewData;
                                }
                            }
                            break;
                        case StruMISAttribute.AttributeType.Grade:
                            if (xml.Descendants("workpiece").FirstOrDefault() != null && xml.Descendants("workpiece").FirstOrDefault().Attribute("material") != null)
                            {
                                xml.Descendants("workpiece").First().Attribute("material").Value = attribute.NewData;
                            }
                            break;
                        case StruMISAttribute.AttributeType.Drawing:
                            if (xml.Descendants("workpiece").FirstOrDefault() != null && xml.Descendants("workpiece").FirstOrDefault().Attribute("drawing") != null)
                            {
                                xml.Descendants("workpiece").First().Attribute("drawing").Value = attribute.NewData;
                            }
                            break;
                        case StruMISAttribute.AttributeType.Mark:
                            if (xml.Descendants("workpiece").FirstOrDefault() != null && xml.Descendants("workpiece").FirstOrDefault().Attribute("position") != null)
                            {
                                xml.Descendants("workpiece").First().Attribute("position").Value = attribute.NewData;
                            }
                            break;
                        case StruMISAttribute.AttributeType.MarkItem:
                            if (xml.Descendants("workpiece").FirstOrDefault() != null && xml.Descendants("workpiece").FirstOrDefault().Attribute("part-number") != null)
                            {
                                xml.Descendants("workpiece").First().Attribute("part-number").Value = attribute.NewData;
                            }
                            break;
                        case StruMISAttribute.AttributeType.ScribeText:
                            // Scribe values always go to the first sijob in the document and to
                            // the first vertex below it.
                            if (xml.Descendants("sijob").FirstOrDefault() != null && xml.Descendants("sijob").FirstOrDefault().Attribute("text") != null)
                            {
                                xml.Descendants("sijob").First().Attribute("text").Value = attribute.NewData;
                            }
                            break;
                        case StruMISAttribute.AttributeType.ScribeXLocation:
                            if (xml.Descendants("sijob").FirstOrDefault() != null && 
                                xml.Descendants("sijob").FirstOrDefault().Descendants("vertex").FirstOrDefault() != null && 
                                xml.Descendants("sijob").FirstOrDefault().Descendants("vertex").FirstOrDefault().Attribute("x") != null)
                            {
                                xml.Descendants("sijob").First().Descendants("vertex").First().Attribute("x").Value = attribute.NewData;
                            }
                            break;
                        case StruMISAttribute.AttributeType.ScribeYLocation:
                            if (xml.Descendants("sijob").FirstOrDefault() != null && 
                                xml.Descendants("sijob").FirstOrDefault().Descendants("vertex").FirstOrDefault() != null && 
                                xml.Descendants("sijob").FirstOrDefault().Descendants("vertex").FirstOrDefault().Attribute("y") != null)
                            {
                                xml.Descendants("sijob").First().Descendants("vertex").First().Attribute("y").Value = attribute.NewData;
                            }
                            break;
                        case StruMISAttribute.AttributeType.Unknown:
                            break;
                    }
                    // Single requires exactly one DataLocation of this type and throws otherwise,
                    // such as when a file records two values of one type.
                    xml.Descendants("DataLocation").Where(x => (StruMISAttribute.AttributeType)Enum.Parse(typeof(StruMISAttribute.AttributeType), x.Attribute("type").Value) == attribute.Type).Single().Attribute("data").Value = attribute.NewData;
                    // Location is the zero-based file line index, which indexes the per-line
                    // elements directly; only the first occurrence of the old text in that line is
                    // replaced.
                    dataIndex = lines[attribute.Location].Attribute("line").Value.IndexOf(attribute.Data);
                    if (dataIndex > -1)
                    {
                        // Example: line "  2" with old data "2" and new data "5" has the match at
                        // index 2 and becomes "  5".
                        lines[attribute.Location].Attribute("line").Value = lines[attribute.Location].Attribute("line").Value.Remove(dataIndex, attribute.Data.Length).Insert(dataIndex, attribute.NewData);
                    }
                }
            }
            // Done on every call, so the XML property returns a new object afterwards.
            mXML = XDocumentToXMLDocument(xml);
        }

        private static XDocument XMLDocumentToXDocument(XmlDocument xml)
        {
            // Produces an independent copy; edits to it reach mXML only after converting back.
            return XDocument.Load(new XmlNodeReader(xml));
        }

        private static XmlDocument XDocumentToXMLDocument(XDocument x)
        {
            XmlDocument xml = new XmlDocument();
            using (XmlReader xmlReader = x.CreateReader())
            {
                xml.Load(xmlReader);
            }
            return xml;
        }
    }
}
