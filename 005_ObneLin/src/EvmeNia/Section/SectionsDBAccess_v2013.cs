/*
 * Loads an XML file into a DataSet and treats every table except one named "Units" as a catalog
 * whose rows are sections keyed by their "Name" column. SectionsDBAccess answers lookups over that
 * set: catalog names, section names and counts, and finding a section by name, searching catalogs
 * in table order when no catalog is given. SectionData wraps one found row and reads its values,
 * column captions, display formats and, for double columns, unit strings from the first row of the
 * Units table. ReadCatalog must run first; before that, and on most failures, lookups return null,
 * 0 or false instead of throwing.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;


namespace EvmeNia.Section
{
    public class SectionsDBAccess
    {
        /// <summary>
        /// Holds the set loaded by ReadCatalog; it is null until then, and the catch blocks below
        /// turn the resulting exceptions into null or 0 results.
        /// </summary>
        protected DataSet m_db = null;
        /// <summary>
        /// Set by ReadCatalog to the file name without extension, or directly through DatabaseName.
        /// </summary>
        protected string m_Name = null;

		public
		SectionsDBAccess()
		{

		}
		
		public
		string DatabaseName
		{
				get { return m_Name; }
				set { m_Name = value; }
		}

        public
        bool ReadCatalog(string file)
        {
            try
            {
                // The new set replaces the old one before reading, so a failed read leaves m_db
                // pointing at the new set, not the previous one, while m_Name keeps its old value.
                m_db = new DataSet();
                m_db.ReadXml(file);
                // Marks every loaded row as unchanged, so the loaded data counts as original
                // rather than as pending additions.
                m_db.AcceptChanges();
                m_Name = Path.GetFileNameWithoutExtension(file);
                return true;
            }
            catch
            {
                return false;
            }
        }

        public
        string[] GetCatalogNames()
        {
            try
            {
                // Units holds unit strings, not sections, so it is left out of the count; for
                // tables A, Units, B this gives 3 - 1 = 2 names, A and B.
                int unitsIdx = m_db.Tables.IndexOf("Units");
                int no = m_db.Tables.Count - (unitsIdx != -1 ? 1 : 0);

                // With no catalog tables the result is null rather than an empty array.
                if (no <= 0)
                    return null;

                string[] cnames = new string[no];

                int i1 = 0;
                for (int i = 0; i < m_db.Tables.Count; i++)
                {
                    if (i == unitsIdx)
                        continue;

                    cnames[i1++] = m_db.Tables[i].TableName;
                }

                return cnames;

            }
            catch
            {
                return null;
            }
        }

        public
        string[] GetCatalogSectionNames(string catalog)
        {
            try
            {
                int idx = m_db.Tables.IndexOf(catalog);

                if (idx == -1)
                    return null;

                DataTable table = m_db.Tables[idx];
                // An empty catalog gives null, like a missing one, which FindSectionCatalog skips.
                if (table.Rows.Count <= 0)
                    return null;

                string[] names = new string[table.Rows.Count];
                for (int i = 0; i < table.Rows.Count; i++)
                {
                    // A table without a Name column throws here, and the catch returns null.
                    names[i] = table.Rows[i]["Name"].ToString();
                }

                return names;
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Flattens the section names of all catalogs into one list, in table order and then row
        /// order.
        /// </summary>
        public
        IList<string> GetCatalogSectionNames()
        {
            try
            {
                List<string> names = new List<string>();

                for (int i = 0; i < m_db.Tables.Count; i++)
                {
                    if (m_db.Tables[i].TableName.CompareTo("Units") == 0)
                        continue;

                    for (int ii = 0; ii < m_db.Tables[i].Rows.Count; ii++)
                    {
                        names.Add(m_db.Tables[i].Rows[ii]["Name"].ToString());
                    }
                }

                return names;
            }
            catch
            {
                // Any failure discards the names gathered so far.
                return null;
            }
        }

        /// <summary>
        /// Returns 0 alike for a missing catalog, an empty one, or no loaded data, so callers
        /// cannot tell these apart.
        /// </summary>
        public
        int GetCatalogSectionCount(string catalog)
        {
            try
            {
                int idx = m_db.Tables.IndexOf(catalog);
                if (idx == -1)
                    return 0;

                return m_db.Tables[idx].Rows.Count;
            }
            catch
            {
                return 0;
            }
        }

        public
        SectionData FindSection(string catalog, string name)
        {
            try
            {
                int idx = m_db.Tables.IndexOf(catalog);
                if (idx == -1)
                    return null;

                // The result is non-null even when no row matches; check its Valid property.
                return new SectionData(m_db.Tables[idx], name);

            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Scans catalogs in table order and their names case-insensitively; the first match wins,
        /// and catalog stays "" when nothing matches.
        /// </summary>
        public
		bool FindSectionCatalog(string name, out string catalog)
        {
            catalog = "";
            string[] cnames = GetCatalogNames();

            if (cnames == null || cnames.Length == 0)
                return false;

            string[] sectionnames;
            for (int i = 0; i < cnames.Length; i++ )
            {
                sectionnames = GetCatalogSectionNames(cnames[i]);
                if (sectionnames == null || sectionnames.Length == 0)
                    continue;

                for(int ii = 0; ii < sectionnames.Length; ii++)
                {
                    if (string.Compare(sectionnames[ii], name, true) == 0)
                    {
                        catalog = cnames[i];
                        return true;
                    }
                }
            }

            return false;
        }

        public
		SectionData FindSection(string name, out string catalog)
		{
		    catalog = "";
		    // The caller's spelling of the name, not the stored one, is passed on to the keyed row
		    // lookup.
		    if(FindSectionCatalog(name, out catalog))
		        return FindSection(catalog, name);
		    else
		        return null;
		}
		
		public
		SectionData FindSection(string name)
        {
            string cat = "";
            if(FindSectionCatalog(name, out cat))
                return FindSection(cat, name);
            else
                return null;
        }
        
        /// <summary>
        /// Same lookup as FindSection's first step, returning the table itself or null.
        /// </summary>
        protected
        DataTable GetCatalog(string catalog)
        {
            try
            {
                int idx = m_db.Tables.IndexOf(catalog);
                if (idx == -1)
                    return null;

                return m_db.Tables[idx];

            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Runs lazily as the caller enumerates; there is no try here, so exceptions, including
        /// those from an unloaded m_db, reach the caller during enumeration.
        /// </summary>
        public
        IEnumerable<SectionData> AllSections
        {
            get
            {
                foreach(DataTable t in m_db.Tables)
                {
                    if(t.TableName.CompareTo("Units") == 0)
                        continue;

                    foreach(DataRow r in t.Rows)
                    {
                        // Rows without a name are skipped because they cannot be found through the
                        // Name key.
                        if(r.IsNull("Name"))
                            continue;

                        yield return new SectionData(t, r["Name"].ToString());
                    }
                }
            }
        }

    }


    /// <summary>
    /// Wraps a single row of a catalog table, found by its Name value, together with the table it
    /// came from.
    /// </summary>
    public
    class SectionData
    {
        /// <summary>
        /// The matched row, or null when the lookup failed; every value accessor checks it first.
        /// </summary>
        private DataRow data;
        private DataTable table;

        public
        DataSet DataSet
        {
            get
            {
                return table.DataSet;
            }
        }

        public
        string Catalog
        {
            get
            {
                return table.TableName;
            }
        }

        public
        string Name
        {
            get
            {
                return data["Name"].ToString();
            }
        }

        public
        bool Valid
        {
            get 
            { 
                // False when no row matched or the constructor failed.
                return !(data == null);
            }
        }

        public
        SectionData(DataTable t, string s)
        {
            try
            {
                table = t;
                // Sets the key on the shared table, so it affects every user of that table; this
                // throws if there is no Name column, or if it holds duplicates or nulls, and the
                // catch handles that.
                t.PrimaryKey = new DataColumn[] { t.Columns["Name"] };
                // Find returns null when no row has this name, which leaves table set but Valid
                // false.
                data = t.Rows.Find(s);
            }
            catch
            {
                // On failure both fields are cleared, so Valid is false and there is no table
                // behind Catalog or DataSet.
                table = null;
                data = null;
            }
        }

        public
        object GetValueFor(string s)
        {
            if (data != null)
            {
                try
                {
                    // A database null becomes null, and an unknown column throws into the catch,
                    // which also yields null.
                    if (data.IsNull(s))
                        return null;

                    return data[s];
                }
                catch 
                {
                    ; // do nothing
                }
            }
            return null;
        }
        
        public
        object GetValueFor(int i)
        {
            if (data != null)
            {
                try
                {
                    if (data.IsNull(i))
                        return null;

                    return data[i];
                }
                catch 
                {
                    ;        
                }
            }
            return null;
        }
        
        public
        int GetValuesCount()
        {
            if(data != null)
            {
                try
                {
                    // One item per table column.
                    return data.ItemArray.Length;
                }
                catch
                {
                    
                }
            }
            
            // -1 signals that there is no row.
            return -1;
        }

        public
        string GetAttributeName(int i)
        {
            if (data != null)
            {
                try
                {
                    // Caption falls back to ColumnName unless it has been set.
                    return table.Columns[i].Caption;
                }
                catch
                {
                    ;        
                }
            }
            return null;        
        }
        
        public
        string GetUnitsFor(int i)
        {
            try
            {
                //  Check if the Column data type is a number
                if(Type.GetTypeCode(table.Columns[i].DataType) != TypeCode.Double)
                    return "";
                    
                // Units is a sibling table in the same DataSet; its first row holds one unit
                // string per column name.
                int idx = table.DataSet.Tables.IndexOf("Units");
                if(idx == -1)
                    return "";
                    
                DataTable t = table.DataSet.Tables[idx];
                if(t.Rows.Count <= 0)
                    return "";
                    
                string name = table.Columns[i].ColumnName;
                
                idx = -1;
                
                // Matches this column's name to a Units column case-insensitively.
                for(int ii = 0; ii < t.Columns.Count; ii ++)
                {
                    if(string.Compare(t.Columns[ii].ColumnName, name, true) == 0)
                    {
                        idx = ii;
                        break;
                    }
                }

                if(idx < 0 || idx >= t.Rows[0].ItemArray.Length)
                    return "";
                    
                // The cast yields null if that cell is not a string, for example a database null.
                return t.Rows[0].ItemArray[idx] as string;
            }
            catch
            {
                return "";
            }
        }
        
        public 
        string GetFormatFor(int i)
        {
            try
            {
                string name = table.Columns[i].ColumnName;
                
                // ID, Name and any unlisted column fall through to the empty format.
                switch(name)
                {
                    case "ID":
                    case "Name":
                    
                        break;
                    
                    case "H":
                    case "b":
                    case "bl":
                    case "bu":
                    case "tf":
                    case "tw":
                    case "d":
                    case "t":
                        // This custom format groups thousands and keeps three decimals, so 1234.5
                        // shows as "1,234.500".
                        return "#,#0.000";
                    
                    case "Ax":
                    case "Ay":
                    case "Az":
                        return "#,#0.000";
                    

                    case "Ix":
                    case "Iy":
                    case "Iz":
                    case "Wely":
                    case "Welz":
                    case "Wply":
                    case "Wplz":
                    case "Iw":
                        return "#,#0.000";
                    
                    default: 		
                    
                        //  not found

                        break;
                }
                                    
            }
            catch
            {

            }
            
            return "";        
        }

        public
        string GetUnitsFor(string s)
        {
            try
            {
                // Resolves the column by name and then applies the numeric-type and Units-table
                // checks of the index overload; an unknown name gives "".
                int i = table.Columns.IndexOf(s);
                if (i == -1)
                    return "";
    
                return GetUnitsFor(i);
            }
            catch
            {
                return "";
            }
        }



    }

}
