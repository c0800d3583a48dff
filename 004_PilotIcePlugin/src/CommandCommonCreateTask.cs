using System.IO;
using System.Linq;
using DataBaseCom;
using RecognizeLib;
using IDataObject = Ascon.Pilot.SDK.IDataObject;

namespace PilotIcePlugin
{
    public partial class CommandCommonCreateTask
    {
        /// <summary>
        /// Registers a drawing of the project as a product, so the task finds it in the database.
        /// Other objects, and any object while the database cannot be opened, are passed over.
        /// </summary>
        protected void ProcessInner(IDataObject _child)
        {
            if (_child.Type.Name != PilotIceTypes.File || !ReaderFileFormat.isFormatDWG(_child.DisplayName))
            {
                return;
            }
            var iFile = _child.Files.FirstOrDefault(f => f.Name == _child.DisplayName);
            if (iFile == null)
            {
                return;
            }
            using (DatabaseCover databaseCover = new DatabaseCover(pilotIcePluginCreateParam.databaseParameters))
            {
                if (databaseCover.databaseOpen())
                {
                    databaseCover.database.storeProductExists(new ProductParam() { guid = _child.Id.ToString("N"), md5 = WrapperMD5.ConvetFromX2(iFile.Md5), ext = Path.GetExtension(_child.DisplayName), projectGuid = pilotIcePluginCreateParam.projectGuid.ToString("N") });
                }
            }
        }
    }
}
