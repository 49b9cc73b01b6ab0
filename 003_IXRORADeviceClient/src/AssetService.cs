/*
 * Turns box and node descriptions into URL paths for icon and image assets. The static *FileName
 * methods pick a file name from the box name, box subtype, node id, node type, network type and
 * node subtype through ordered string checks. The instance methods then look for that file under
 * the root path plus the matching asset folder. They return a URL path to it, or to that folder's
 * fallback file when it is absent. Node id 1 is handled as the master box by every method that
 * takes a node id.
 */
using System;
using System.IO;
using System.Linq;
using IXRORA.Common;

namespace IXRORA.DeviceClient
{
    public class AssetService : IAssetService
    {
        /// <summary>
        /// Fallback names used when the chosen file is missing; the fallback files' own existence
        /// is never checked.
        /// </summary>
        public const string NODEICON_FALLBACK_FILENAME = "NodeIcon_FALLBACK.svg";
        public const string MASTERIMAGE_FALLBACK_FILENAME = "BoxImage_FALLBACK.png";
        public const string NODEIMAGE_FALLBACK_FILENAME = "NodeImage_FALLBACK.png";

        /// <summary>
        /// Absolute base folder; used only to build the paths passed to File.Exists and never part
        /// of a returned URL.
        /// </summary>
        private string rootPath { get; }
        /// <summary>
        /// Asset folders below the root; each one serves both as the disk location and as the URL
        /// prefix for its kind of asset.
        /// </summary>
        private string treeviewIconsPath { get; }
        private string masterImagesPath { get; }
        private string nodeImagesPath { get; }

        public AssetService(string absoluteRootPath, string treeviewIconsPath, string masterImagesPath, string nodeImagesPath)
        {
            this.rootPath = absoluteRootPath;
            // Either separator is accepted; the file checks use the platform's.
            this.treeviewIconsPath = treeviewIconsPath.Replace('\\', Path.DirectorySeparatorChar);
            this.masterImagesPath = masterImagesPath.Replace('\\', Path.DirectorySeparatorChar);
            this.nodeImagesPath = nodeImagesPath.Replace('\\', Path.DirectorySeparatorChar);
        }

        // 'path' param should be an absolute path
        private static string MapToRelativeUrl(string path)
        {
            // The file scheme and host are only there so UriBuilder can be built; the caller gets
            // back its Path, which the three Get* methods join to a file name with '/'.
            var uriBuilder = new UriBuilder(Uri.UriSchemeFile, "localhost")
            {
                Path = path
            };
            return uriBuilder.Path; // Return only the absolute path without scheme or host
        }

        /// <summary>
        /// Gets the name from GetMasterImageFileName, checks for it at
        /// rootPath/masterImagesPath/name, and builds the URL from masterImagesPath alone. For
        /// example, if BoxImage_IAV.png is absent, the result is the folder URL followed by
        /// /BoxImage_FALLBACK.png.
        /// </summary>
        public string GetMasterImage(string boxName, string boxSubtypeName)
        {
            var fileName = GetMasterImageFileName(boxName, boxSubtypeName);
            var filePath = Path.Combine(this.rootPath, masterImagesPath, fileName);
            var relativeUrl = MapToRelativeUrl(masterImagesPath);
            return File.Exists(filePath) ? $"{relativeUrl}/{fileName}" : $"{relativeUrl}/{MASTERIMAGE_FALLBACK_FILENAME}";
        }

        public string GetNodeImage(int nodeId, string nodeType, string networkType, string boxName, string boxSubTypeName, int? nodeSubTypeId)
        {
            var fileName = GetNodeImageFileName(nodeId, nodeType, networkType, boxName, boxSubTypeName, nodeSubTypeId);

            // Node id 1 is the master box, and GetNodeImageFileName then returns a box image name,
            // so the lookup switches to the master folder and its fallback to match.
            var isMaster = nodeId.Equals(1);

            var fallback = isMaster ? MASTERIMAGE_FALLBACK_FILENAME : NODEIMAGE_FALLBACK_FILENAME;
            var imagesPath = isMaster ? masterImagesPath : nodeImagesPath;

            // The disk check and the URL both use the folder chosen above, so a master image is
            // never looked for in the node folder.
            var filePath = Path.Combine(this.rootPath, imagesPath, fileName);
            var relativeUrl = MapToRelativeUrl(imagesPath);
            return File.Exists(filePath) ? $"{relativeUrl}/{fileName}" : $"{relativeUrl}/{fallback}";
        }

        /// <summary>
        /// Same lookup as the image methods, but with one icon folder and one fallback for every
        /// node, master included.
        /// </summary>
        public string GetNodeIcon(int nodeId, string nodeType, string networkType, string boxName, string boxSubTypeName, int? nodeSubTypeId)
        {
            var fileName = GetNodeIconFileName(nodeId, nodeType, networkType, boxName, boxSubTypeName, nodeSubTypeId);
            var filePath = Path.Combine(this.rootPath, treeviewIconsPath, fileName);
            var relativeUrl = MapToRelativeUrl(treeviewIconsPath);
            return File.Exists(filePath) ? $"{relativeUrl}/{fileName}" : $"{relativeUrl}/{NODEICON_FALLBACK_FILENAME}";
        }

        /// <summary>
        /// Checks run top to bottom and the first match wins: 'IAV' anywhere in the box name beats
        /// everything else, and ENERGY subtypes are matched by substring. A null box name throws on
        /// the first Contains.
        /// </summary>
        public static string GetMasterImageFileName(string boxName, string boxSubtypeName)
        {
            if (boxName.Contains("IAV"))
            {
                return "BoxImage_IAV.png";
            }
            else if (boxName.Equals("ENERGY"))
            {
                // PREMIUM needs a side marker (_R or _L); a PREMIUM subtype with neither falls
                // through to the SKY and COMFORT checks and, failing those, to the .svg default.
                if (boxSubtypeName.Contains("PREMIUM") && boxSubtypeName.Contains("_R"))
                {
                    return "BoxImage_ENERGY_PREMIUM_R.png";
                }
                else if (boxSubtypeName.Contains("PREMIUM") && boxSubtypeName.Contains("_L"))
                {
                    return "BoxImage_ENERGY_PREMIUM_L.png";
                }
                else if (boxSubtypeName.Contains("SKY"))
                {
                    return "BoxImage_ENERGY_SKY.png";
                }
                else if (boxSubtypeName.Contains("COMFORT_PLUS"))
                {
                    return "BoxImage_ENERGY_COMFORT_PLUS.png";
                }
                else if (boxSubtypeName.Contains("COMFORT"))
                {
                    // COMFORT_PLUS is tested first because 'COMFORT' is a substring of it;
                    // otherwise ENERGY_COMFORT_PLUS would map to BoxImage_ENERGY_COMFORT.png.
                    return "BoxImage_ENERGY_COMFORT.png";
                }
                else
                {
                    // The ENERGY default is the only box image name here with an .svg extension.
                    return "BoxImage_ENERGY.svg";
                }
            }
            else if (boxName.Equals("INTELLIHUB"))
            {
                // The subtype becomes part of the name; a null subtype interpolates as empty,
                // giving BoxImage_INTELLIHUB_.png.
                return $"BoxImage_{boxName}_{boxSubtypeName}.png";

            }
            else
            {
                // Any other box name maps directly, e.g. RENO gives BoxImage_RENO.png.
                return $"BoxImage_{boxName}.png";
            }
        }

        /// <summary>
        /// Master boxes get a box icon, and virtual UCRH and UCCO2 nodes reuse the BSRH and BSCO2
        /// icons. A few fixed node ids on ENERGY and IQDIN boxes get their own icons, and
        /// everything else gets NodeIcon_{nodeType}.svg. Unlike the image picker, IAV is matched on
        /// the exact box name. For non-master nodes, a null node type throws at the first Equals.
        /// </summary>
        public static string GetNodeIconFileName(int nodeId, string nodeType, string networkType, string boxName, string boxSubTypeName, int? nodeSubTypeId)
        {
            // Master node
            if (nodeId == 1)
            {
                // PREMIUM is checked first and needs no side marker here; COMFORT_PLUS comes
                // before COMFORT, so ENERGY_COMFORT_PLUS yields
                // NodeIcon_BOX_ENERGY_COMFORT_PLUS.svg.
                if (boxName.Equals("ENERGY"))
                {
                    if (boxSubTypeName.Contains("PREMIUM")) return "NodeIcon_BOX_ENERGY_PREMIUM.svg";
                    else if (boxSubTypeName.Contains("SKY")) return "NodeIcon_BOX_ENERGY_SKY.svg";
                    else if (boxSubTypeName.Contains("COMFORT_PLUS")) return "NodeIcon_BOX_ENERGY_COMFORT_PLUS.svg";
                    else if (boxSubTypeName.Contains("COMFORT")) return "NodeIcon_BOX_ENERGY_COMFORT.svg";
                    else return "NodeIcon_BOX_ENERGY.svg";
                }
                else if (boxName.Equals("IAV"))
                {
                    return "NodeIcon_IAV.svg";
                }
                else
                {
                    return $"NodeIcon_BOX_{boxName}.svg";
                }
            }

            // virtual nodes
            else if (nodeType.Equals("UCRH") && networkType.Equals("VIRT"))
            {
                return "NodeIcon_BSRH.svg";
            }
            else if (nodeType.Equals("UCCO2") && networkType.Equals("VIRT"))
            {
                return "NodeIcon_BSCO2.svg";
            }
            else if (nodeType.Equals("UC") && networkType.Equals("VIRT") && boxName.Equals("ENERGY"))
            {
                // Any other virtual UC id on an ENERGY box leaves this branch without returning.
                // Because it sits in the if/else chain, it skips the Others block and gets the
                // default, e.g. id 60 gives NodeIcon_UC.svg.
                if (nodeId == 59) return "NodeIcon_PERILEX.svg";
                if (nodeId == 67) return "NodeIcon_TIMEPROGRAM.svg";
            }

            // Others
            else
            {
                if (nodeType.Equals("SWITCH"))
                {
                    return $"NodeIcon_SWITCH_{networkType}.svg";
                }
                else if (nodeType.Equals("WXSENSOR"))
                {
                    // This is a nullable comparison: a null subtype matches none of the three and
                    // gets NodeIcon_WXSENSOR.svg.
                    if (nodeSubTypeId == SubTypeConstants.WX_ELSNER || nodeSubTypeId == SubTypeConstants.WX_PAPOUCH || nodeSubTypeId == SubTypeConstants.WX_IOT)
                    {
                        return $"NodeIcon_{nodeType}_SUBTYPE_{nodeSubTypeId}.svg";
                    }
                }
                else if (nodeType.Equals("UC") && networkType.Equals("VIRT") && boxName.Equals("IQDIN"))
                {
                    // This branch is reachable because the virtual UC branch above requires
                    // ENERGY; other ids get NodeIcon_UC.svg.
                    if (nodeId == 135) return "NodeIcon_NIGHTBOOST.svg";
                }
            }

            // Default
            return $"NodeIcon_{nodeType}.svg";
        }

        /// <summary>
        /// Master nodes reuse the box image name. Otherwise the first matching branch wins,
        /// checking the BSRH, VLV, EAV, IAV, BSCO2 and virtual UC cases before the catch-all block;
        /// any case left without a return gets NodeImage_{nodeType}.png.
        /// </summary>
        public static string GetNodeImageFileName(int nodeId, string nodeType, string networkType, string boxName, string boxSubTypeName, int? nodeSubTypeId)
        {
            // Master node
            if (nodeId == 1)
            {
                return GetMasterImageFileName(boxName, boxSubTypeName);
            }
            else
            {
                if (nodeType.Equals("BSRH") || (nodeType.Equals("UCRH") && networkType.Equals("VIRT")))
                {
                    // PREMIUM is tested first, and the COMFORT test also catches COMFORT_PLUS. Any
                    // other ENERGY subtype reaches the last branch and yields
                    // NodeImage_BSRH_ENERGY.png.
                    if (boxName.Equals("ENERGY") && boxSubTypeName.Contains("PREMIUM"))
                    {
                        return "NodeImage_BSRH_ENERGY_PREMIUM.png";
                    }
                    else if (boxName.Equals("ENERGY") && boxSubTypeName.Contains("COMFORT"))
                    {
                        return "NodeImage_BSRH_ENERGY_COMFORT.png";
                    }
                    else if (boxName.Equals("ENERGY") && boxSubTypeName.Contains("SKY"))
                    {
                        return "NodeImage_BSRH_ENERGY_SKY.png";
                    }
                    else if (boxName.Equals("RENO") && nodeId.Equals(38))
                    {
                        // Only node id 38 on RENO and node id 32 on SILENT2 get a PCB image; other
                        // ids on those boxes get the per-box BSRH image.
                        return $"NodeImage_BSRH_RENO_PCB.png";
                    }
                    else if (boxName.Equals("SILENT2") && nodeId.Equals(32))
                    {
                        return $"NodeImage_BSRH_SILENT2_PCB.png";
                    }
                    else
                    {
                        return $"NodeImage_BSRH_{boxName}.png";
                    }
                }
                else if (nodeType.Equals("VLV") && networkType.Equals("VIRT") && boxName.Equals("ENERGY"))
                {
                    // This test must come before the substring VLV test below, which would
                    // otherwise catch this case too.
                    return "NodeImage_VLV_ENERGY.png";
                }
                else if (nodeType.Contains("VLV"))
                {
                    // These are substring tests, run in the order VLV, EAV, IAV, so a type
                    // containing both VLV and IAV gets the VLV image.
                    return "NodeImage_VLV.png";
                }
                else if (nodeType.Contains("EAV"))
                {
                    return "NodeImage_EAV.png";
                }
                else if (nodeType.Contains("IAV"))
                {
                    return "NodeImage_IAV.png";
                }
                else if (nodeType.Equals("BSCO2") || (nodeType.Equals("UCCO2") && networkType.Equals("VIRT")))
                {
                    // Virtual UCCO2 nodes are caught here, so the subtype 2 check further down
                    // only ever sees non-virtual UCCO2 nodes.
                    return $"NodeImage_BSCO2_{boxName}.png";
                }
                else if (nodeType.Equals("UC") && networkType.Equals("VIRT") && boxName.Equals("ENERGY"))
                {
                    // Ids other than 59 and 67 leave this branch, skip the else block, and get
                    // NodeImage_UC.png.
                    if (nodeId.Equals(59))
                    {
                        return "NodeImage_PERILEX.png";
                    }
                    else if (nodeId.Equals(67))
                    {
                        return "NodeImage_TIMEPROGRAM.png";
                    }
                }
                else if (nodeType.Equals("UC") && networkType.Equals("VIRT") && boxName.Equals("IQDIN"))
                {
                    if (nodeId == 135) return "NodeImage_NIGHTBOOST.png";
                }
                else
                {
                    if (nodeType.Equals("UCCO2") && nodeSubTypeId.HasValue && nodeSubTypeId.Value.Equals(2))
                    {
                        return "NodeImage_UCCO2_SUBTYPE_2.png";
                    }
                    else if (nodeType.Equals("SWITCH"))
                    {
                        return $"NodeImage_SWITCH_{networkType}.png";
                    }
                    else if (nodeType.Equals("CLIMA") || nodeType.Equals("WXSENSOR"))
                    {
                        // The subtype is written as a number; a null subtype interpolates as
                        // empty, e.g. NodeImage_CLIMA_SUBTYPE_.png.
                        return $"NodeImage_{nodeType}_SUBTYPE_{nodeSubTypeId}.png";
                    }
                    else if (nodeType.Equals("HEATODA"))
                    {
                        // Unlike the BSRH branch, SKY is tested last here. An unmatched subtype
                        // gets NodeImage_HEATODA.png, and a null subtype throws.
                        if (boxSubTypeName.Contains("PREMIUM")) return "NodeImage_HEATODA_PREMIUM.png";
                        if (boxSubTypeName.Contains("COMFORT")) return "NodeImage_HEATODA_COMFORT.png";
                        if (boxSubTypeName.Contains("SKY")) return "NodeImage_HEATODA_SKY.png";
                    }
                }
            }

            // Default
            return $"NodeImage_{nodeType}.png";
        }
    }
}
