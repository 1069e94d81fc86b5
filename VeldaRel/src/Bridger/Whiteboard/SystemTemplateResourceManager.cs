/*
 * Installs the bundled system whiteboard templates from their archive directory into the system
 * template manager, once. Config returns early unless that directory exists, deletes any existing
 * system template manager directory, then creates a template from each listed archive present and
 * appends it. Afterwards the archive directory is deleted, so later calls return at the first
 * check; any exception is logged and swallowed.
 */
using System;
using System.IO;
using System.Linq;
using VeldaRel.Common.Const;
using VeldaRel.Log;

namespace VeldaRel.Bridger.Whiteboard
{
    class SystemTemplateResourceManager
    {
        /// <summary>
        /// Archive names, in the order their templates are appended.
        /// </summary>
        private static readonly string[] TemplateNames =
        {
            "DF9C57D441B74A35ABC78D000D223AED_v1.zip",
            "BCBB70939F784157A4B0DDE4A99E4415_v1.zip",
            "7496823EA8A4417FAC868E9EE5D257E8_v1.zip",
            "727918D8D6E940E7AF94580DEDF9C55F_v1.zip",
            "9183B97F8D2643C0B0FE83FC3EE0CCE1_v1.zip",
            "7C519166A8824D8CB300D73DD195DA9B_v1.zip",
            "4A32F985D9AA4453BCE0E23A5E82049F_v1.zip",
            "2F218F86E13143148218DAA68F6E1911_v1.zip"
        };

        public static void Config()
        {
            try
            {
                if (!Directory.Exists(SitePathConst.SystemTemplateResourceZipDirecoty))
                {
                    return;
                }
                if (!TemplateNames.Any())
                {
                    return;
                }

                // Deleted before App.SystemTemplateManager is called, so the manager is fetched
                // only after the old directory is gone.
                if (Directory.Exists(SitePathConst.SystemTemplateManagerPath))
                {
                    Directory.Delete(SitePathConst.SystemTemplateManagerPath, true);
                }

                var manager = App.SystemTemplateManager();
                foreach (var name in TemplateNames)
                {
                    // Plain concatenation, so the directory constant must end with a path
                    // separator.
                    var path = SitePathConst.SystemTemplateResourceZipDirecoty + name;
                    // Missing archives and archives that yield no item are skipped; the rest are
                    // created and appended in array order.
                    if (File.Exists(path))
                    {
                        // newGuid is passed as false for every archive.
                        var obj = manager.CreateItemFromZip(path, false);
                        if (obj != null)
                        {
                            manager.Append(obj);
                        }
                    }
                }
                Directory.Delete(SitePathConst.SystemTemplateResourceZipDirecoty, true);
            }
            catch (Exception e)
            {
                // If the exception occurs before the final delete, the archive directory remains
                // and the next Config call tries again.
                LogHelper.WriteException(e);
            }
        }
    }
}
