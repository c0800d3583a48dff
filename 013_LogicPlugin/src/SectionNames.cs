/*
 * Maps section abbreviations to full section names. Short forms such as "ВК" are first normalized
 * with the "ИОС." prefix, and the result is then looked up in FullNames. Unknown keys pass through
 * unchanged in both steps, so they can be chained safely.
 */
using System.Collections.Generic;

namespace LogicPlugin
{
    public static class SectionNames
    {
        /// <summary>
        /// Returns the input when it has no mapping. The empty key maps to the catch-all "Прочие
        /// документы" entry. Dictionary.TryGetValue throws ArgumentNullException on null.
        /// </summary>
        public static string FullName(string shortName)
        {
            string fullName = "";
            if (!FullNames.TryGetValue(shortName, out fullName))
            {
                return shortName;
            }
            return fullName;
        }

        /// <summary>
        /// Passes unknown abbreviations through unchanged. For example,
        /// FullName(NormalizedAbbr("ВК")) goes "ВК" → "ИОС.ВК" → the two-level path "Сведения об
        /// инженерном оборудовании\Система водоснабжения".
        /// </summary>
        public static string NormalizedAbbr(string abbr)
        {
            string norm = "";
            if (!normalizedAbbr.TryGetValue(abbr, out norm))
            {
                return abbr;
            }
            return norm;
        }

        /// <summary>
        /// Public and mutable, so other code can add or change mappings. A value containing a
        /// backslash names a nested section, one level per path part.
        /// </summary>
        public static Dictionary<string, string> FullNames = new Dictionary<string, string>(){
            { "ПЗ","Пояснительная записка"},
            { "ПЗУ","Схема планировочной организации земельного участка"},
            { "АР","Архитектурные решения"},
            { "КР","Конструктивные и объёмно-планировочные решения"},
            { "ИОС.ЭС","Сведения об инженерном оборудовании\\Система электроснабжения"},
            { "ИОС.ВК","Сведения об инженерном оборудовании\\Система водоснабжения"},
            { "ИОС.НВК","Сведения об инженерном оборудовании\\Система водоотведения"},
            { "ИОС.ОВ","Сведения об инженерном оборудовании\\Отопление, вентиляция и кондиционирование воздуха, тепловые сети"},
            { "ИОС.СС","Сведения об инженерном оборудовании\\Сети связи"},
            { "ИОС.ГС","Сведения об инженерном оборудовании\\Система газоснабжения"},
            { "ИОС.ТХ","Сведения об инженерном оборудовании\\Технологические решения"},
            { "ИОС.АТХ","Сведения об инженерном оборудовании\\Автоматизация технологического процесса"},
            { "ПОС","Проект организации строительства"},
            { "ПОД","Проект организации работ по сносу или демонтажу объектов капитального строительства"},
            { "ООС","Перечень мероприятий по охране окружающей среды"},
            { "ПБ","Мероприятия по обеспечению пожарной безопасности"},
            { "ЭЭ","Мероприятия по обеспечению соблюдения требований энергетической эффективности и оснащённости приборами учёта"},
            { "ТБЭ","Требования к обеспечению безопасной эксплуатации объектов капитального строительства"},
            { "СМ","Смета на строительство объектов капитального строительства"},
            { "","Прочие документы"},
        };

        /// <summary>
        /// Used only by NormalizedAbbr. Each key is the bare engineering-systems code, and each
        /// value is a key in FullNames.
        /// </summary>
        private static Dictionary<string, string> normalizedAbbr = new Dictionary<string, string>() {
            { "ЭС","ИОС.ЭС"},
            { "ВК","ИОС.ВК"},
            { "НВК","ИОС.НВК"},
            { "ОВ","ИОС.ОВ"},
            { "СС","ИОС.СС"},
            { "ГС","ИОС.ГС"},
            { "ТХ","ИОС.ТХ"},
            { "АТХ","ИОС.АТХ"},
        };
    }
}
