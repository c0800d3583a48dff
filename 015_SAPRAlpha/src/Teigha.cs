using Teigha.Core; 
using Teigha.TD;
using SAPR_Alpha;

namespace SAPR_Alpha
{
    public class ExHostAppServicesFontCorrect : Teigha.TD.ExHostAppServices
    {
        /// <summary>
        /// Переопредeление метода которяый вернет имя файла шрифта для подстановки
        /// </summary>
        /// <param name="pFont">шрифт</param>
        /// <param name="unicodeChar">символ который не находит в текущем шрифте</param>
        /// <param name="pDb">текущая база</param>
        /// <returns>имя шрифта для подстановки</returns>
        public override string getSubstituteFontByChar(Teigha.Core.OdFont pFont, char unicodeChar, Teigha.TD.OdDbDatabase pDb)
		{
			return string.Empty;
		}

        /// <summary>
        /// Переопредeление метода которяый вернет имя файла шрифта для подстановки
        /// затем можно обработать имя и вернуть полный путь к файлу для открытия
        /// </summary>
        /// <param name="fileName">Имя файла</param>
        /// <param name="pDb">текущая база</param>
        /// <param name="hint">указатель типа файла</param>
        /// <returns></returns>
        public override string findFile(string fileName, OdRxObject pDb, OdDbBaseHostAppServices.FindFileHint hint)
        {
            // The engine's own search runs first; the font table is only a fallback for font
            // files.
            string res = base.findFile(fileName, pDb, hint);
            if (string.IsNullOrEmpty(res) && 
                hint == OdDbBaseHostAppServices.FindFileHint.kFontFile)
            {
                string fontPath = TableFont.FindFont(fileName);
                if (!string.IsNullOrEmpty(fontPath))
                {
                    res = fontPath;
                }
            }
            return res;
        }
    }//class ExHostAppServicesFontCorrect

    /// <summary>
    /// Класс для доступа к мультипрограмму Teigha.dwg
    /// где  ODA Platform
    /// </summary>
    public sealed class TeighaSVC
    {
        private static ExSystemServices teighaSystemSvc = null;
        private static ExHostAppServicesFontCorrect teighaHOST = null;
        public static ExSystemServices SystemServices
        {
            get
            {
                // The getter initializes only when the system services are missing.
                if (teighaSystemSvc == null) init();
                return teighaSystemSvc;
            }
        }
        public static Teigha.TD.ExHostAppServices HOST
        {
            get
            {
                initial();
                return teighaHOST;
            }
        }
        private TeighaSVC()
        {
        }
        private static void init()
        {
            teighaSystemSvc = new ExSystemServices();
            teighaHOST = new ExHostAppServicesFontCorrect();
            // The host object is created before the engine is initialized, and initialization runs
            // at most once because init is only reached when a field is null.
            TD_Db.odInitialize(teighaSystemSvc);
        }
        public static void initial()
        {
            if (teighaHOST == null) init();
        }
        public static void TeighaLoadApp(string _nameApp)
        {
            TeighaLoadAppValue(_nameApp);
        }

        public static Teigha.Core.OdRxModule TeighaLoadAppValue(string _nameApp)
        {
            initial();
            // Loading a module needs the engine initialized first, hence the call to initial.
            return Teigha.Core.Globals.odrxDynamicLinker().loadApp(_nameApp);
        }
    }//end class TeighaSVC
}
