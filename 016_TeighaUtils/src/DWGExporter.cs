/*
 * Copies DWG drawings together with the files they depend on, and makes trimmed or re-rendered DWG
 * copies through the Teigha libraries. An exporter instance walks a drawing's text-style table to
 * find font files and its block table to find external references and raster images. It copies
 * what it finds into the destination folder and reports each problem through its OnError event
 * rather than throwing. Xrefs are exported by calling Export again, guarded by an instance set of
 * paths in progress. The static methods work on a copy of a drawing: they erase entities that fall
 * outside given areas, or flatten one layout by exporting it to DWF and importing that back into a
 * new DWG. ExportDocument and ExportFile chain these steps and turn the collected error reports
 * into a single exception.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using RecognizeLib;
using SAPR_Alpha;
using Teigha.TD;
using Teigha.Core;
using System.Text;

namespace TeighaUtils
{
    /// <summary>
    /// Instance members carry per-export state, the OnError subscribers and the set of xrefs being
    /// exported, and recursive xref exports share that state through the same instance; the static
    /// members use neither and raise no events.
    /// </summary>
    public class DWGExporter
    {
        /// <summary>
        /// Copies _srcFile to _dstFile after first copying the fonts, xrefs and raster images it
        /// uses into the folder of _dstFile. Bad input is reported through OnError and the method
        /// returns without copying. Errors while reading are caught and reported as Generic, so the
        /// caller learns of failures only through the event.
        /// </summary>
        public void Export(string _srcFile, string _dstFile, IEnumerable<string> fontLocations)
        {
            // The extension test is case-insensitive, so "plan.dwg" and "PLAN.DWG" both pass; a
            // nested xref whose path ends otherwise is rejected here as InvalidSource.
            if (string.IsNullOrEmpty(_srcFile) || !_srcFile.ToUpper().EndsWith(".DWG"))
            {
                reportError(DWGExportErrorInfo.ErrorType.InvalidSource, _srcFile, "");
                return;
            }

            // Only emptiness is checked; whether the target folder exists is left to the later
            // copies.
            if (string.IsNullOrEmpty(_dstFile))
            {
                reportError(DWGExportErrorInfo.ErrorType.InvalidTarget, _srcFile, _dstFile);
                return;
            }

            // A missing source, including an xref reached recursively, is reported as FileNotFound
            // with an empty second name.
            if (!File.Exists(_srcFile))
            {
                reportError(DWGExportErrorInfo.ErrorType.FileNotFound, _srcFile, "");
                return;
            }

            // Every dependency goes into this one folder. A nested xref's own fonts and images
            // land here too, because the recursive Export derives the same folder from a
            // destination inside it.
            string dstFileDir = Path.GetDirectoryName(_dstFile);

            try
            {
                using (OdDbDatabase dbase = TeighaSVC.HOST.readFile(_srcFile))
                {
                    // Dependencies are copied before the drawing itself, so if any of these steps
                    // throws, the final copy of the drawing is skipped.
                    exportFonts(dbase, dstFileDir, fontLocations);
                    exportXref(dbase, dstFileDir, fontLocations);
                    // The file is copied byte for byte; nothing read into dbase is written back.
                    File.Copy(_srcFile, _dstFile, true);
                }
            }
            catch (OdEdException ex)
            {
                // Both handlers pass the source path as the related name too, so a Generic report
                // does not say which step failed.
                reportError(DWGExportErrorInfo.ErrorType.Generic, _srcFile, _srcFile);
            }
            catch (Exception ex)
            {
                reportError(DWGExportErrorInfo.ErrorType.Generic, _srcFile, _srcFile);
            }
        }

        /// <summary>
        /// With no subscribers, errors are silently dropped; every failure path in the instance
        /// methods goes through here.
        /// </summary>
        private void reportError(DWGExportErrorInfo.ErrorType error, string dwgFile, string xrefFile)
        {
            if (OnError != null)
                OnError(new DWGExportErrorInfo(error, dwgFile, xrefFile));
        }

        #region Экпорт внешних ссылок (подрисуночную подложку)

        /// <summary>
        /// Экспорт xref-ов для заданного файла
        /// </summary>
        /// <param name="dwgFile"></param>
        /// <param name="exportDir"></param>
        public void ExportXRef(string dwgFile, string exportDir, IEnumerable<string> fontLocations)
        {
            // Exports the xrefs and raster images of dwgFile into exportDir without copying
            // dwgFile itself or its fonts; nested xref drawings still get their fonts through
            // Export. Read errors are reported as Generic.
            try
            {
                using (OdDbDatabase dbase = TeighaSVC.HOST.readFile(dwgFile))
                {
                    exportXref(dbase, exportDir, fontLocations);
                }
            }
            catch (OdEdException ex)
            {
                reportError(DWGExportErrorInfo.ErrorType.Generic, dwgFile, dwgFile);
            }
            catch (Exception ex)
            {
                reportError(DWGExportErrorInfo.ErrorType.Generic, dwgFile, dwgFile);
            }
        }

        /// <summary>
        /// Walks every block table record. Xref blocks are exported recursively through Export, and
        /// layout blocks (model and paper spaces) are scanned for raster images whose source files
        /// are copied into exportDir.
        /// </summary>
        private void exportXref(OdDbDatabase database, string exportDir, IEnumerable<string> fontLocations)
        {
            // Relative xref and image paths are resolved against the folder the database was read
            // from, which for ExportDocument is the destination folder.
            string dbaseDir = Path.GetDirectoryName(database.getFilename());

            using (OdDbBlockTable blkTbl = (OdDbBlockTable)database.getBlockTableId().safeOpenObject())
            {
                OdDbSymbolTableIterator blkTbl_iter = blkTbl.newIterator();
                blkTbl_iter.start();

                while (!blkTbl_iter.done())
                {
                    using (OdDbBlockTableRecord block = (OdDbBlockTableRecord)blkTbl_iter.getRecordId().safeOpenObject())
                    {
                        // For xref blocks pathName holds the referenced drawing path as stored in
                        // this drawing, either absolute or relative.
                        if (block.isFromExternalReference())
                        {
                            // получаем имя файла XREF-а
                            string xrefFileName = System.IO.Path.GetFileName(block.pathName());
                            // Example: a drawing in D:\proj with xref path "sub\base.dwg" resolves
                            // to D:\proj\sub\base.dwg, and its copy is named base.dwg directly in
                            // exportDir, so the subfolder is not kept.
                            string fullpath = Path.IsPathRooted(block.pathName()) ? block.pathName() : Path.Combine(dbaseDir, block.pathName());

                            // Normalizing with GetFullPath and upper case gives a relative
                            // spelling and an absolute spelling of the same file one shared key.
                            string xrefKey = Path.GetFullPath(fullpath).ToUpperInvariant();
                            // Add returns false while that xref is already being exported further
                            // up this recursion, which stops cycles such as A referencing B
                            // referencing A. The key is removed afterwards, so the same xref
                            // reached again through a sibling reference is exported again.
                            if (exportingXrefs.Add(xrefKey))
                            {
                                Export(fullpath, Path.Combine(exportDir, xrefFileName), fontLocations);
                                exportingXrefs.Remove(xrefKey);
                            }
                        }

                        // Raster images are looked for only directly in layout blocks; images
                        // inside other block definitions are not visited.
                        if (block.isLayout())
                        {
                            OdDbObjectIterator entries_iter = block.newIterator();
                            entries_iter.start();

                            while (!entries_iter.done())
                            {
                                using (OdDbEntity entry = OdDbEntity.cast(entries_iter.objectId().openObject()))
                                {
                                    if (entry is OdDbRasterImage)
                                    {
                                        OdDbRasterImage image = entry as OdDbRasterImage;

                                        // Images without a valid definition id are skipped without
                                        // a report.
                                        if (image.imageDefId().isValid())
                                        {
                                            // The as cast yields null when the object is not a
                                            // raster image definition, and that image is then
                                            // skipped.
                                            using (OdDbRasterImageDef image_def = image.imageDefId().openObject() as OdDbRasterImageDef)
                                            {
                                                if (image_def != null)
                                                {
                                                    try
                                                    {
                                                        string imageFileName = System.IO.Path.GetFileName(image_def.sourceFileName());
                                                        // Resolved by the same rule as xrefs, and copied
                                                        // under its last path component straight into
                                                        // exportDir.
                                                        string imagePath = System.IO.Path.IsPathRooted(image_def.sourceFileName()) ? image_def.sourceFileName() : Path.Combine(dbaseDir, image_def.sourceFileName());

                                                        // A missing image is reported as FileNotFound,
                                                        // naming the drawing and the resolved path, and the
                                                        // scan goes on.
                                                        if (File.Exists(imagePath))
                                                            File.Copy(imagePath, Path.Combine(exportDir, imageFileName), true);
                                                        else
                                                            reportError(DWGExportErrorInfo.ErrorType.FileNotFound, database.getFilename(), imagePath);
                                                    }
                                                    catch (Exception ex)
                                                    {
                                                        // Any copy failure is reported per image, so one bad
                                                        // image does not stop the scan.
                                                        reportError(DWGExportErrorInfo.ErrorType.Generic, database.getFilename(), image_def.sourceFileName());
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }

                                entries_iter.step();
                            }
                        }
                    }

                    blkTbl_iter.step();
                }
            }
        }

        #endregion 

        #region Экспорт шрифтов

        /// <summary>
        /// Экспортировать шрифты для заданного файла
        /// </summary>
        /// <param name="dwgFile"></param>
        /// <param name="exportDir"></param>
        public void ExportFonts(string dwgFile, string exportDir, IEnumerable<string> fontLocations)
        {
            // Opens dwgFile and copies into exportDir only the font files its text styles name;
            // xrefs are not followed.
            try
            {
                using (OdDbDatabase dbase = TeighaSVC.HOST.readFile(dwgFile))
                {
                    exportFonts(dbase, exportDir, fontLocations);
                }
            }
            catch (OdEdException ex)
            {
                reportError(DWGExportErrorInfo.ErrorType.Generic, dwgFile, dwgFile);
            }
            catch (Exception ex)
            {
                reportError(DWGExportErrorInfo.ErrorType.Generic, dwgFile, dwgFile);
            }
        }

        /// <summary>
        /// Works in two passes. The first collects each distinct font file name from the text-style
        /// table, together with the first font folder that holds it, and reports FontNotFound for
        /// the rest. The second copies the found files into exportDir. A null or empty
        /// fontLocations leaves every font unfound.
        /// </summary>
        private void exportFonts(OdDbDatabase database, string exportDir, IEnumerable<string> fontLocations)
        {
            string dbaseDir = Path.GetDirectoryName(database.getFilename());
            // Enumerable.Repeat with a count of zero gives an empty list typed by the anonymous
            // type, so later Add calls can use the same {FontName, Location} shape.
            var processedFonts = Enumerable.Repeat(new { FontName = "", Location = "" }, 0).ToList();

            using (OdDbTextStyleTable tstTbl = (OdDbTextStyleTable)database.getTextStyleTableId().safeOpenObject())
            {
                OdDbSymbolTableIterator tst_iter = tstTbl.newIterator();
                tst_iter.start();

                while (!tst_iter.done())
                {
                    using (OdDbTextStyleTableRecord record = (OdDbTextStyleTableRecord)tst_iter.getRecordId().safeOpenObject())
                    {
                        // Quotes are stripped and only a non-empty name is looked up; styles with
                        // no font file name are skipped.
                        string fontName = record.fileName().Replace("\"", "");
                        if (!string.IsNullOrEmpty(fontName))
                        {
                            // Example: "Fonts\Romans.SHX" becomes "romans.shx". The folder part
                            // stored in the drawing is dropped, and the name is searched only in
                            // fontLocations.
                            fontName = Path.GetFileName(fontName.ToLower());
                            // A font shared by several styles is looked up and reported once,
                            // including a font that was not found.
                            if (processedFonts.FindIndex((entry) => entry.FontName == fontName) == -1)
                            {
                                bool found = false;
                                if (fontLocations != null)
                                {
                                    // Folders are tried in the given order and the first hit wins:
                                    // with folders A then B and romans.shx in both, the file in A
                                    // is used.
                                    foreach (string fontLocationDir in fontLocations)
                                    {
                                        string fontLocation = Path.Combine(fontLocationDir, fontName);
                                        found = File.Exists(fontLocation);
                                        if (found)
                                        {
                                            processedFonts.Add(new { FontName = fontName, Location = fontLocation });
                                            break;
                                        }
                                    }
                                }

                                // Unfound fonts are still recorded, with an empty Location, so the
                                // duplicate check above suppresses repeat reports.
                                if (!found)
                                {
                                    processedFonts.Add(new { FontName = fontName, Location = "" });
                                    reportError(DWGExportErrorInfo.ErrorType.FontNotFound, database.getFilename(), fontName);
                                }
                            }
                        }
                    }
                    tst_iter.step();
                }
            }

            // Copying waits until the style table has been read; entries with an empty Location
            // are skipped and any copy failure is reported with the source path.
            foreach (var fontInfo in processedFonts)
            {
                try
                {
                    if (!string.IsNullOrEmpty(fontInfo.Location))
                        File.Copy(fontInfo.Location, Path.Combine(exportDir, fontInfo.FontName), true);
                }
                catch (Exception ex)
                {
                    reportError(DWGExportErrorInfo.ErrorType.Generic, database.getFilename(), fontInfo.Location);
                }
            }
        }

        #endregion

        /// <summary>
        /// Describes one failure. Error gives its kind and FileName the drawing being processed.
        /// XrefName holds the related item, which may be an xref or image path, a font name, the
        /// target path, the source path again or an empty string, depending on where the report was
        /// raised.
        /// </summary>
        public class DWGExportErrorInfo
        {
            public readonly ErrorType Error;
            public readonly string FileName;
            public readonly string XrefName;

            public enum ErrorType
            {
                Generic,
                InvalidSource,
                InvalidTarget,
                FileNotFound,
                FontNotFound
            }

            public DWGExportErrorInfo(ErrorType error, string fileName, string xrefName)
            {
                Error = error;
                FileName = fileName;
                XrefName = xrefName;
            }
        }

        public delegate void ExportErrorHandler(DWGExportErrorInfo err);
        /// <summary>
        /// Raised synchronously on the exporting thread, once per problem.
        /// </summary>
        public event ExportErrorHandler OnError;

        /// <summary>
        /// Upper-cased full paths of the xref drawings being exported in the active recursion; each
        /// entry is added before and removed after its nested Export.
        /// </summary>
        private HashSet<string> exportingXrefs = new HashSet<string>();

        /// <summary>
        /// Copies originalFile to targetFile and erases from the copy each entity whose extents are
        /// not fully inside an area tied to its layout. Each tuple pairs a layout handle value with
        /// an area. In a layout with no tuple, every entity whose extents can be computed is
        /// erased, apart from locked-layer cases. Non-DWG input is ignored and targetFile is not
        /// created.
        /// </summary>
        public static void SaveModelAreas(string originalFile,
            string targetFile,
            IEnumerable<Tuple<long, AreaInfo>> areas)
        {
            if (!ReaderFileFormat.isFormatDWG(originalFile))
                return;

            try
            {
                List<OdDbObjectId> removedEntities = new System.Collections.Generic.List<OdDbObjectId>();

                // The copy keeps the source attributes, so a read-only source would give a
                // read-only target that save could not overwrite; the flag is cleared here.
                File.Copy(originalFile, targetFile, true);
                FileAttributes attr = File.GetAttributes(targetFile);
                if ((attr & FileAttributes.ReadOnly) == FileAttributes.ReadOnly)
                {
                    attr &= ~FileAttributes.ReadOnly;
                    File.SetAttributes(targetFile, attr);
                }

                using (OdDbDatabase database = TeighaSVC.HOST.readFile(targetFile))
                {
                    using (OdDbBlockTable blockTable = (OdDbBlockTable)database.getBlockTableId().safeOpenObject())
                    {
                        OdDbSymbolTableIterator blockTableIterator = blockTable.newIterator();
                        blockTableIterator.start();

                        while (!blockTableIterator.done())
                        {
                            using (OdDbBlockTableRecord tableRecord = (OdDbBlockTableRecord)blockTableIterator.getRecordId().safeOpenObject())
                            {
                                // Only layout blocks are scanned, so entities inside block
                                // definitions are judged through their inserts, never one by one.
                                if (tableRecord.isLayout())
                                {
                                    OdDbObjectIterator entityIterator = tableRecord.newIterator();
                                    entityIterator.start();

                                    while (!entityIterator.done())
                                    {
                                        // Ids already erased are skipped without being opened.
                                        if (!entityIterator.objectId().isErased())
                                        {
                                            try
                                            {
                                                using (OdDbEntity entity = OdDbEntity.cast(entityIterator.objectId().openObject()))
                                                {
                                                    OdGeExtents3d bounds = new OdGeExtents3d();

                                                    // An entity is kept only when an area for its layout
                                                    // holds both corners of its extents, and entities
                                                    // whose extents fail are kept. Example: with an area
                                                    // covering (0,0)-(100,50) for this layout, extents
                                                    // (10,10)-(20,20) stay, while (90,10)-(130,20) are
                                                    // erased because the max corner is outside.
                                                    if ((entity.getGeomExtents(bounds) == Teigha.Core.OdResult.eOk) &&
                                                        areas.FirstOrDefault((areaEntry) =>
                                                            areaEntry.Item1 == (long)tableRecord.getLayoutId().getHandle().ToUInt64() &&
                                                            areaEntry.Item2.contains(bounds.minPoint().x, bounds.minPoint().y) &&
                                                            areaEntry.Item2.contains(bounds.maxPoint().x, bounds.maxPoint().y)) == null)
                                                        removedEntities.Add(entityIterator.objectId());
                                                }
                                            }
                                            catch (Exception ex)
                                            {
                                                // An exception with this exact message leaves the
                                                // entity in place and the scan goes on; any other
                                                // error propagates to the caller.
                                                if (ex.Message != "Layer is locked")
                                                    throw;
                                            }
                                        }

                                        entityIterator.step();
                                    }
                                }
                            }

                            blockTableIterator.step();
                        }
                    }


                    // Erasure runs only after both loops finish, inside one transaction, so no
                    // entity is opened for write while the block records are being walked.
                    database.startTransaction();
                    EraseEntities(removedEntities);
                    database.endTransaction();

                    // The changed database overwrites targetFile, the file it was read from.
                    database.save(targetFile);
                    database.Dispose();
                }
            }
            catch (Exception ex)
            {
                throw;
            }
        }

        /// <summary>
        /// Opens each collected id for write and erases it. Ids already erased, duplicates in the
        /// list among them, are skipped, and a null list does nothing. Exceptions thrown by erase
        /// are swallowed, so one failing entity does not stop the rest.
        /// </summary>
        private static void EraseEntities(List<OdDbObjectId> _removedEntities)
        {
            if (_removedEntities != null)
            {
                foreach (var entity in _removedEntities)
                {
                    if (!entity.isErased())
                    {
                        using (OdDbObject obj = entity.safeOpenObject(OpenMode.kForWrite))
                        {
                            try
                            {
                                if (obj.isErased() == false)
                                    obj.erase(true);
                            }
                            catch (Exception)
                            { }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Copies originalFile to targetFile and erases, in every layout, each entity whose extents
        /// lie entirely outside _area; it then fits every viewport table record to the area and
        /// saves. Unlike the list variant, entities that only partly overlap the area are kept, and
        /// the one area applies to all layouts alike.
        /// </summary>
        public static void SaveModelAreas(string originalFile,
            string targetFile,
            AreaInfo _area)
        {
            if (!ReaderFileFormat.isFormatDWG(originalFile))
                return;

            try
            {
                List<OdDbObjectId> removedEntities = new System.Collections.Generic.List<OdDbObjectId>();

                File.Copy(originalFile, targetFile, true);
                FileAttributes attr = File.GetAttributes(targetFile);
                if ((attr & FileAttributes.ReadOnly) == FileAttributes.ReadOnly)
                {
                    attr &= ~FileAttributes.ReadOnly;
                    File.SetAttributes(targetFile, attr);
                }

                using (OdDbDatabase database = TeighaSVC.HOST.readFile(targetFile))
                {
                    database.startTransaction();

                    using (OdDbBlockTableRecord tableRecord = (OdDbBlockTableRecord)database.getModelSpaceId().safeOpenObject(OpenMode.kForWrite))
                    {
                        OdDbObjectIterator entityIterator = tableRecord.newIterator();
                        entityIterator.start();

                        while (!entityIterator.done())
                        {
                            using (OdDbEntity entity = OdDbEntity.cast(entityIterator.objectId().safeOpenObject()))
                            {
                                if (!entity.isErased())
                                {
                                    if (entity is OdDbBlockReference)
                                    {
                                    }
                                }
                            }

                            entityIterator.step();
                        }
                    }

                    database.endTransaction();

                    // Each layout block is read with an identity transformation, so extents are
                    // compared in that block's own coordinates.
                    using (OdDbBlockTable blockTable = (OdDbBlockTable)database.getBlockTableId().safeOpenObject())
                    {
                        OdDbSymbolTableIterator blockTableIterator = blockTable.newIterator();
                        blockTableIterator.start();

                        while (!blockTableIterator.done())
                        {
                            using (OdDbBlockTableRecord tableRecord = (OdDbBlockTableRecord)blockTableIterator.getRecordId().safeOpenObject())
                            {
                                if (tableRecord.isLayout())
                                {
                                    // считываем все элементы layout-а
                                    read(tableRecord, new Transformation(), tableRecord.getName(),
                                        new OdGeExtents3d(), ref _area, ref removedEntities);
                                }
                            }

                            blockTableIterator.step();
                        }
                    }

                    // Erasure again waits for the read pass to finish, and it shares one
                    // transaction with the viewport update.
                    database.startTransaction();
                    EraseEntities(removedEntities);

                    using (OdDbViewportTable viewportTable = (OdDbViewportTable)database.getViewportTableId().safeOpenObject())
                    {
                        OdDbSymbolTableIterator viewportTableIterator = viewportTable.newIterator();
                        viewportTableIterator.start();

                        while (!viewportTableIterator.done())
                        {
                            using (OdDbViewportTableRecord record = (OdDbViewportTableRecord)viewportTableIterator.getRecordId().safeOpenObject(OpenMode.kForWrite))
                            {
                                // Every viewport table record is centred on the area. Example:
                                // bounds (0,0)-(100,50) give centre (50,25), and width and height
                                // come from the area's width() and height().
                                record.setCenterPoint(new OdGePoint2d((_area.boundLowerX + _area.boundUpperX) / 2, (_area.boundLowerY + _area.boundUpperY) / 2));
                                record.setWidth(_area.width());
                                record.setHeight(_area.height());
                            }

                            viewportTableIterator.step();
                        }
                    }

                    database.endTransaction();

                    // closeInput finishes reading from targetFile before save writes over that
                    // same path.
                    database.closeInput();
                    database.save(targetFile);
                }
            }
            catch (Exception ex)
            {
                throw;
            }
        }

        private static void read(OdDbObjectId _id, Transformation _transformation,
            OdDbObjectId _layoutId,
            ref IEnumerable<Tuple<long, AreaInfo>> _areas, ref List<OdDbObjectId> _removed)
        {
            try
            {
                using (OdDbEntity entity = OdDbEntity.cast(_id.openObject()))
                {
                    if (entity is OdDbBlockReference)
                        read((OdDbBlockReference)entity, _transformation, ref _areas, ref _removed);
                    else
                    {
                        OdGeExtents3d bounds = new OdGeExtents3d();

                        if ((entity.getGeomExtents(bounds) == Teigha.Core.OdResult.eOk) &&
                            _areas.FirstOrDefault((areaEntry) =>
                                areaEntry.Item1 == (long)_layoutId.getHandle().ToUInt64() &&
                                areaEntry.Item2.contains(bounds.minPoint().x, bounds.minPoint().y) &&
                                areaEntry.Item2.contains(bounds.maxPoint().x, bounds.maxPoint().y)) == null)
                            _removed.Add(_id);
                    }
                }
            }
            catch (OdEdException ex)
            {
            }
        }

        private static void read(OdDbBlockReference _blockReference,
                                 Transformation _transformation,
                                 ref IEnumerable<Tuple<long, AreaInfo>> _areas, ref List<OdDbObjectId> _removed)
        {
            using (OdDbBlockTableRecord entity = (OdDbBlockTableRecord)_blockReference.blockTableRecord().safeOpenObject())
            {
                read(entity, new Transformation(_transformation, _blockReference.blockTransform()), ref _areas, ref _removed);
            }
        }

        private static void read(OdDbBlockTableRecord                  _blockTableRecords,
                                 Transformation                        _transformation,
                                 ref   IEnumerable<Tuple<long, AreaInfo>> _areas, ref List<OdDbObjectId> _removed)
        {
            OdDbObjectIterator entitiesIterator = _blockTableRecords.newIterator();
            entitiesIterator.start();

            while (!entitiesIterator.done())
            {
                read(entitiesIterator.objectId(), _transformation, _blockTableRecords.getLayoutId(), ref _areas, ref _removed);

                entitiesIterator.step();
            }
        }

        /// <summary>
        /// Marks _id for erasure when its extents, after _transformation, miss the area on either
        /// axis. An OdEdException while opening or measuring the entity, or failed extents, leaves
        /// it in place.
        /// </summary>
        private static void read(OdDbObjectId _id,
                                 Transformation _transformation,
                                 OdDbObjectId _layoutId,
                                 string _blockName,
                                 OdGeExtents3d _blockExtents,
                                 ref AreaInfo _area, 
                                 ref List<OdDbObjectId> _removed)
        {
            try
            {
                using (OdDbEntity entity = OdDbEntity.cast(_id.openObject()))
                {
                    // An insert is kept or erased whole, so a block definition that other inserts
                    // share is never changed.
                    OdGeExtents3d bounds = new OdGeExtents3d();

                    if (entity.getGeomExtents(bounds) == Teigha.Core.OdResult.eOk)
                    {
                        // The transformation maps the extents into the layout's coordinates before
                        // the test; at the top level it is the identity.
                        bounds = _transformation.apply(bounds);
                        // Removed only when the box lies wholly outside. Example: area
                        // (0,0)-(100,50); a box (120,10)-(150,20) has min x 120 above 100 and is
                        // erased, while (90,10)-(130,20) reaches into the area and is kept.
                        if (bounds.maxPoint().x < _area.boundLowerX || bounds.maxPoint().y < _area.boundLowerY ||
                            bounds.minPoint().x > _area.boundUpperX || bounds.minPoint().y > _area.boundUpperY)
                            _removed.Add(_id);
                    }
                }
            }
            catch (OdEdException ex)
            {
            }
        }

        /// <summary>
        /// Passes every entity of the block record to the single-entity overload, with the record's
        /// own layout id and the same transformation, area and removal list.
        /// </summary>
        private static void read(OdDbBlockTableRecord _blockTableRecords,
                                 Transformation _transformation,
                                 string          _blockName,
                                 OdGeExtents3d   _blockExtents,
                                 ref AreaInfo _area, ref List<OdDbObjectId> _removed)
        {
            OdDbObjectIterator entitiesIterator = _blockTableRecords.newIterator();
            entitiesIterator.start();

            while (!entitiesIterator.done())
            {
                read(entitiesIterator.objectId(), _transformation, _blockTableRecords.getLayoutId(), 
                    _blockName, _blockExtents, ref _area, ref _removed);

                entitiesIterator.step();
            }
        }

        /// <summary>
        /// Сохранить layout в DWG-формат
        /// </summary>
        /// <param name="originalFile">директория, где лежит DWG</param>
        /// <param name="targetFile"></param>
        /// <param name="LayoutName"></param>
        public static void SaveLayoutAsDWG(string originalFile, string targetFile, string LayoutName)
        {
            // Produces targetFile as a DWG holding only what the named layout draws. It exports
            // that layout of a temporary copy to DWF, then imports the DWF into a new database
            // saved in the source's DWG version. Non-DWG input is ignored.
            if (!ReaderFileFormat.isFormatDWG(originalFile))
                return;

            string TDrawingTempPath = Path.GetTempPath();
            // GetTempFileName creates both files empty; the copy below overwrites the first, and
            // the second is handed to the DWF exporter as its output.
            string tmpFileName = Path.GetTempFileName();
            string TemporaryFileDWF = Path.GetTempFileName();

            // Fallback version, replaced by the source's own version once the copy is read.
            DwgVersion originalDwgVersion = DwgVersion.vAC27;

            try
            {
                // All work is done on a copy with the read-only flag cleared, so originalFile
                // itself is never opened by the library.
                File.Copy(originalFile, tmpFileName, true);
                FileAttributes attr = File.GetAttributes(tmpFileName);
                if ((attr & FileAttributes.ReadOnly) == FileAttributes.ReadOnly)
                {
                    attr &= ~FileAttributes.ReadOnly;
                    File.SetAttributes(tmpFileName, attr);
                }

                // Преобразуем рисунок в DWF-формат
                using (OdDbDatabase database = TeighaSVC.HOST.readFile(tmpFileName))
                {
                    // The layout is made current before export; nothing in the export parameters
                    // names a layout.
                    database.setCurrentLayout(LayoutName);
                    originalDwgVersion = database.originalFileVersion();

                    using (DwExportParams pars = new DwExportParams())
                    {
                        OdRxModule dwfExport = Teigha.Core.Globals.odrxDynamicLinker().loadApp("TD_Dwf7Export");
                        // If the export module cannot be loaded, the user sees a message box and
                        // the method returns without creating targetFile; the finally block still
                        // deletes the copy.
                        if (dwfExport == null)
                        {
                            MessageBox.Show("Failed to load DWF export module", "Error");
                            return;
                        }
                        else
                        {
                            // The loaded module's native pointer is wrapped in the typed
                            // DwfExportModule class so that its create method can be called.
                            DwfExportModule m = new DwfExportModule(OdRxModule.getCPtr(dwfExport).Handle, false);

                            pars.setDatabase(database);
                            pars.setDwfFileName(TemporaryFileDWF);
                            // Hidden layers and invisible text are left out of the DWF, so they
                            // are also absent from the DWG built from it.
                            pars.setExportInvisibleLayers(false);
                            pars.setExportInvisibleText(false);
                            pars.setBackground((uint)Color.White.ToArgb());
                            pars.setColorMapOptimize(false);
                            pars.setFormat(DW_FORMAT.DW_UNCOMPRESSED_BINARY);
                            pars.setInkedArea(false);
                            pars.setSkipNamedViewsInfo(true);

                            OdDwfExport e = m.create();
                            e.exportDwf(pars);
                        }
                    }

                    // closeInput releases the temporary drawing before the import step begins.
                    database.closeInput();
                }

                // Теперь из DWF-формата делаем dwg-формат
                OdRxModule dwfModule = Teigha.Core.Globals.odrxDynamicLinker().loadModule("TD_Dwf7Import");
                // The import module is loaded and wrapped the same way; the importer is configured
                // through its property dictionary.
                OdDwfImportModule dwfImportModule = new OdDwfImportModule(OdRxModule.getCPtr(dwfModule).Handle, false);
                using (OdDwfImport dwfImport = dwfImportModule.create())
                {
                    OdRxDictionary prop = dwfImport.properties();

                    // The import fills a fresh empty database, and that database is what
                    // targetFile receives, so only what the DWF carries survives.
                    using (OdDbDatabase currention = TeighaSVC.HOST.createDatabase())
                    {
                        prop.putAt("Database", currention);
                        prop.putAt("DwfPath", new OdRxVariantValue(TemporaryFileDWF));
                        prop.putAt("ImportW3d", new OdRxVariantValue(false));
                        prop.putAt("LayoutNumber", new OdRxVariantValue(-1));
                        prop.putAt("PreserveColorIndices", new OdRxVariantValue(false));

                        OdDwfImport.ImportResult result;
                        result = dwfImport.import();

                        // On success XCLIPFRAME is set to 0 and the result is written in the
                        // source's DWG version; any other import result throws with the result
                        // name.
                        if (result == OdDwfImport.ImportResult.success)
                        {
                            currention.setXCLIPFRAME(0);
                            currention.writeFile(targetFile, SaveType.kDwg, originalDwgVersion);
                        }
                        else
                            throw new Exception(string.Format("Error importing DWF : {0}", result.ToString()));

                        currention.closeInput();
                    }
                }
            }
            catch (Exception ex)
            {
                throw;
            }
            finally
            {
                // The copied drawing is deleted whatever happened, and failures to delete it are
                // ignored so they cannot hide an exception already in flight.
                try
                {
                    if (File.Exists(tmpFileName))
                        File.Delete(tmpFileName);
                }
                catch (Exception ex)
                {
                }
            }
        }

        #region методы для экспортирования документа в Teigha
        /// <summary>
        /// Сохранить таблицу dwg-документа в другой dwg-документ
        /// </summary>
        /// <param name="_srcFile"></param>
        /// <param name="_dstFile"></param>
        public static void ExportDocument(string _srcFile, string _dstFile, 
            long _layoutId, AreaInfo _areaInfo)
        {
            // All four arguments must be usable, otherwise the method does nothing and reports
            // nothing. _layoutId is compared with layout handle values in SaveModelAreas, so only
            // entities of the layout with that handle that lie within the area survive.
            if (!String.IsNullOrWhiteSpace(_srcFile) && 
                !String.IsNullOrWhiteSpace(_dstFile) && 
                _layoutId > 0 &&
                _areaInfo != null)
            {
                // 1. Обрезаем модель dwg по размерам листа и сохранем в _dstFile
                SaveModelAreas(_srcFile, 
                               _dstFile, 
                               new[] { new Tuple<long, AreaInfo>(_layoutId, _areaInfo) }.AsEnumerable());
                
                // Fonts are looked for only in the application's startup folder.
                List<string> fontLocations = new List<string>();
                
                fontLocations.Add(Application.StartupPath);

                DWGExporter exporter = new DWGExporter();

                StringBuilder errors = new StringBuilder();
                // Each report becomes one line of kind, drawing and related name; nothing is
                // thrown until both steps have run.
                exporter.OnError += (error) => errors.AppendFormat("{0} : {1} {2}\n", error.Error, error.FileName, error.XrefName);

                //*** 2. Сохраняем внешние документы, к которым привязан файл
                exporter.ExportXRef(_dstFile, Path.GetDirectoryName(_dstFile), fontLocations);

                //*** 3. Сохраняем все шрифты для только что созданного документа
                exporter.ExportFonts(_dstFile, Path.GetDirectoryName(_dstFile), fontLocations);

                // Any collected report, a missing font included, makes the whole call fail, even
                // though _dstFile has already been written.
                if (errors.Length > 0)
                    throw new Exception(errors.ToString());
            }
        }
        #endregion

        /// <summary>
        /// Copies one file to _dstFile. A DWG goes through Export, so its fonts, xrefs and images
        /// are copied too; any other file is copied as is. A blank _srcFile does nothing, and
        /// fontPaths are the folders searched for fonts.
        /// </summary>
        public static void ExportFile(string _srcFile, string _dstFile, List<string> fontPaths)
        {
            if (!String.IsNullOrWhiteSpace(_srcFile))
            {
                //копирование рисунка в DWG

                if (ReaderFileFormat.isFormatDWG(_srcFile))
                {
                    DWGExporter exporter = new DWGExporter();

                    StringBuilder errors = new StringBuilder();
                    // ok turns false on the first report of any kind, so even a missing font ends
                    // in an exception once Export returns.
                    bool ok = true;

                    // Each report adds one localized line. The name shown is XrefName for missing
                    // files, missing fonts and other errors, and FileName for an invalid source or
                    // target.
                    exporter.OnError += (error) =>
                    {
                        ok = false;
                        switch (error.Error)
                        {
                            case DWGExporter.DWGExportErrorInfo.ErrorType.FileNotFound:
                                errors.Append("Файл не найден : ");
                                errors.Append(error.XrefName);
                                errors.Append("\n");
                                break;

                            case DWGExporter.DWGExportErrorInfo.ErrorType.InvalidSource:
                                errors.Append("Некорректное имя экспортируемого документа : ");
                                errors.Append(error.FileName);
                                errors.Append("\n");
                                break;

                            case DWGExporter.DWGExportErrorInfo.ErrorType.InvalidTarget:
                                errors.Append("Некорректное имя конечного документа : ");
                                errors.Append(error.FileName);
                                errors.Append("\n");
                                break;

                            case DWGExporter.DWGExportErrorInfo.ErrorType.FontNotFound:
                                errors.Append("Не найден шрифт : ");
                                errors.Append(error.XrefName);
                                errors.Append("\n");
                                break;

                            default:
                                errors.Append("Ошибка при экспорте файла : ");
                                errors.Append(error.XrefName);
                                errors.Append("\n");
                                break;
                        }
                    };

                    exporter.Export(_srcFile, _dstFile, fontPaths);

                    // All lines gathered during the export, nested xrefs included, are thrown
                    // together.
                    if (!ok)
                        throw new Exception(errors.ToString());
                }
                else
                {
                    // A non-DWG file overwrites any existing _dstFile and its dependencies are not
                    // handled.
                    File.Copy(_srcFile, _dstFile, true);                  
                }
            }
        }
    }
}
