// Stands in for the Pipeline client library (PipelineService) and its server: the site is one JSON
// file, site.json, in the folder that sitePath names. Every call reads it and writes back its changes.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using Newtonsoft.Json;
using ZENRERO.Pipeline.SharedLib;

namespace PipelineIntegrator
{
    public class PipelineService : IPipelineService
    {
        public const string SiteFileName = "site.json";

        private static readonly JsonSerializerSettings jsonSettings = new JsonSerializerSettings
        {
            NullValueHandling = NullValueHandling.Ignore,
            DefaultValueHandling = DefaultValueHandling.Ignore,
            Formatting = Formatting.Indented
        };

        public PipelineService()
        {
        }

        public string GetResourceClientManagerSignature(string sitePath, string user, string pass)
        {
            Site site = Load(sitePath);
            SiteUser siteUser = site.Users.FirstOrDefault(u => u.Name == user && u.Password == pass);
            if (siteUser == null)
            {
                throw new Exception("invalid user");
            }
            // The ribbon signs in on every availability check, so a user keeps the signature once handed out.
            if (string.IsNullOrEmpty(siteUser.Signature))
            {
                siteUser.Signature = Guid.NewGuid().ToString("N");
                Save(sitePath, site);
            }
            return siteUser.Signature;
        }

        public ObservableCollection<SharedComparisonGroup> GetHouseComparisonGroupsFromPipeline(string sitePath, string signature, string houseId)
        {
            Site site = Open(sitePath, signature);
            ObservableCollection<SharedComparisonGroup> groups = new ObservableCollection<SharedComparisonGroup>();
            foreach (SharedComparisonGroup group in site.ComparisonGroups.Where(g => g.Houses_Id == houseId))
            {
                group.Options = group.Options ?? new List<SharedComparisonGroupOption>();
                groups.Add(group);
            }
            return groups;
        }

        public string SetHouseComparisonGroupToPipeline(string sitePath, string signature, string houseId, SharedComparisonGroup group)
        {
            Site site = Open(sitePath, signature);
            SharedComparisonGroup stored = Copy(group);
            stored.Houses_Id = houseId;
            if (string.IsNullOrEmpty(stored.ImportComparisonGroups_CompareTo))
            {
                stored.ImportComparisonGroups_CompareTo = "0";
            }

            // Options arrive without ids and replace the stored ones.
            int nextOptionId = site.ComparisonGroups.SelectMany(g => g.Options ?? new List<SharedComparisonGroupOption>())
                .Select(o => o.Id).DefaultIfEmpty(0).Max() + 1;
            stored.Options = stored.Options ?? new List<SharedComparisonGroupOption>();
            foreach (SharedComparisonGroupOption option in stored.Options)
            {
                option.Id = nextOptionId++;
            }

            int index = site.ComparisonGroups.FindIndex(g => g.ImportComparisonGroups_Id == stored.ImportComparisonGroups_Id);
            if (index >= 0 && ToInt(stored.ImportComparisonGroups_Id) > 0)
            {
                site.ComparisonGroups[index] = stored;
            }
            else
            {
                int nextId = site.ComparisonGroups.Select(g => ToInt(g.ImportComparisonGroups_Id)).DefaultIfEmpty(0).Max() + 1;
                stored.ImportComparisonGroups_Id = nextId.ToString();
                site.ComparisonGroups.Add(stored);
            }
            Save(sitePath, site);
            return stored.ImportComparisonGroups_Id;
        }

        public void DeleteComparisonGroup(string sitePath, string signature, string houseId, string compGroupId)
        {
            Site site = Open(sitePath, signature);
            List<SharedComparisonGroup> houseGroups = site.ComparisonGroups.Where(g => g.Houses_Id == houseId).ToList();
            HashSet<string> removed = new HashSet<string>();
            if (houseGroups.Any(g => g.ImportComparisonGroups_Id == compGroupId))
            {
                removed.Add(compGroupId);
            }

            // Sub-groups go with their parent, down the CompareTo chain.
            bool found = removed.Count > 0;
            while (found)
            {
                found = false;
                foreach (SharedComparisonGroup group in houseGroups)
                {
                    if (!removed.Contains(group.ImportComparisonGroups_Id) && removed.Contains(group.ImportComparisonGroups_CompareTo))
                    {
                        removed.Add(group.ImportComparisonGroups_Id);
                        found = true;
                    }
                }
            }

            if (site.ComparisonGroups.RemoveAll(g => g.Houses_Id == houseId && removed.Contains(g.ImportComparisonGroups_Id)) > 0)
            {
                Save(sitePath, site);
            }
        }

        public bool SendProductsToPipeline(string sitePath, string signature, SharedBIMImport import)
        {
            Site site = Open(sitePath, signature);
            SharedBIMImport stored = Copy(import);
            if (!ResolveAsset(site, stored))
            {
                return false;
            }

            string now = DateTime.Now.ToString("yyyy-MM-dd HH:mm");
            stored.Id = site.Imports.Select(f => f.BIMImport.Id).DefaultIfEmpty(0).Max() + 1;
            stored.ImportDate = string.IsNullOrEmpty(stored.ImportDate) ? now : stored.ImportDate;
            stored.Configs = stored.Configs ?? new List<SharedBIMImportConfig>();
            stored.Options = stored.Options ?? new List<SharedBIMImportOption>();
            stored.Products = stored.Products ?? new List<SharedBIMImportProduct>();
            foreach (SharedBIMImportProduct product in stored.Products)
            {
                product.Parameters = product.Parameters ?? new List<SharedBIMImportParameter>();
                product.ElementIds = product.ElementIds ?? new List<SharedBIMImportProductElementIds>();
            }
            if (string.IsNullOrEmpty(stored.ImportName))
            {
                string name = stored.Configs.Count > 0 ? stored.Configs[0].Name : stored.AssetName;
                stored.ImportName = name + " - " + now;
            }

            site.Imports.Add(new SharedBIMImportFile
            {
                FileName = stored.ImportName,
                TypeName = stored.ImportType ?? "",
                SourceName = stored.SourceName,
                ImportDate = now,
                BIMImport = stored
            });
            Save(sitePath, site);
            return true;
        }

        public ObservableCollection<SharedBIMImportFile> GetBIMImportFiles(string sitePath, string signature, string houseId)
        {
            Site site = Open(sitePath, signature);
            int assetId = ToInt(houseId);
            return new ObservableCollection<SharedBIMImportFile>(site.Imports.Where(f => f.BIMImport.AssetId == assetId));
        }

        public SharedBIMImportPreview GetBIMImportPreview(string sitePath, string signature, string importId)
        {
            Site site = Open(sitePath, signature);
            SharedBIMImportPreview preview = new SharedBIMImportPreview();
            SharedBIMImportFile file = site.Imports.FirstOrDefault(f => f.BIMImport.Id == ToInt(importId));
            if (file == null)
            {
                return preview;
            }

            SharedBIMImport import = file.BIMImport;
            preview.BIMImportId = import.Id;
            string houseId = HouseIdOf(site, import).ToString();
            List<string> knownOptions = new List<string>();
            if (site.StructuralHouseOptions.TryGetValue(houseId, out List<SharedStructuralHouseOption> houseOptions))
            {
                knownOptions = houseOptions.Where(o => o.StructuralOption != null).Select(o => o.StructuralOption.Name).ToList();
            }

            foreach (SharedBIMImportOption option in import.Options)
            {
                if (!knownOptions.Contains(option.Name) && !preview.BIMImportPreviewMissingOptions.Any(m => m.BIMImportOption_Name == option.Name))
                {
                    preview.BIMImportPreviewMissingOptions.Add(new SharedBIMImportPreviewMissingOption
                    {
                        BIMImportOption_Name = option.Name,
                        BIMImportOption_Code = option.Code
                    });
                }
            }
            foreach (SharedBIMImportProduct product in import.Products)
            {
                if (!site.Products.Contains(product.Name) && !preview.BIMImportPreviewMissingProducts.Any(m => m.BIMImportProduct_Name == product.Name))
                {
                    preview.BIMImportPreviewMissingProducts.Add(new SharedBIMImportPreviewMissingProduct
                    {
                        BIMImportProduct_Name = product.Name,
                        BIMImportProduct_Description = product.Description,
                        BIMImportProduct_Unit = product.Unit,
                        BIMImportProduct_Manufacturer = product.Manufacturer,
                        BIMImportProduct_Style = product.Style
                    });
                }
            }
            return preview;
        }

        public bool DeleteBIMImportById(string sitePath, string signature, string BIMImportId)
        {
            Site site = Open(sitePath, signature);
            int id = ToInt(BIMImportId);
            if (site.Imports.RemoveAll(f => f.BIMImport.Id == id) == 0)
            {
                return false;
            }
            Save(sitePath, site);
            return true;
        }

        public string InitiateComparisonInPipeline(string sitePath, string signature, SharedBIMImportCalculateComparisonData data)
        {
            Site site = Open(sitePath, signature);
            SiteComparison comparison = new SiteComparison
            {
                Id = site.Comparisons.Select(c => c.Id).DefaultIfEmpty(0).Max() + 1,
                Date = DateTime.Now.ToString("yyyy-MM-dd HH:mm"),
                Data = Copy(data)
            };
            site.Comparisons.Add(comparison);

            // A compared import shows "Processed" in its type, so the add-in does not send it again.
            List<int> ids = data.BIMImportIds ?? new List<int>();
            foreach (SharedBIMImportFile file in site.Imports.Where(f => ids.Contains(f.BIMImport.Id)))
            {
                if (!file.TypeName.Contains("Processed"))
                {
                    file.TypeName = file.TypeName + " - Processed";
                }
            }
            Save(sitePath, site);
            return comparison.Id.ToString();
        }

        public string GetDeltaAsBuiltMaximumLevelComparison(string sitePath, string signature)
        {
            return Open(sitePath, signature).MaximumLevelComparison.ToString();
        }

        public ObservableCollection<SharedHouse> GetAllHousesFromPipeline(string sitePath, string signature)
        {
            return new ObservableCollection<SharedHouse>(Open(sitePath, signature).Houses);
        }

        public ObservableCollection<SharedStructuralHouseOption> GetStructuralHouseOptions(string sitePath, string signature, string houseId)
        {
            Site site = Open(sitePath, signature);
            if (houseId != null && site.StructuralHouseOptions.TryGetValue(houseId, out List<SharedStructuralHouseOption> options))
            {
                return new ObservableCollection<SharedStructuralHouseOption>(options);
            }
            return new ObservableCollection<SharedStructuralHouseOption>();
        }

        public ObservableCollection<SharedJob> GetAllActiveJobsFromPipeline(string sitePath, string signature, string user)
        {
            Site site = Open(sitePath, signature);
            ObservableCollection<SharedJob> jobs = new ObservableCollection<SharedJob>();
            // A job with no UserAccount is visible to every user.
            foreach (SharedJob job in site.Jobs.Where(j => !j.IsClosed && (j.UserAccount == null || j.UserAccount.UserName == user)))
            {
                job.House = job.House ?? site.Houses.FirstOrDefault(h => h.HouseId == job.HouseId);
                jobs.Add(job);
            }
            return jobs;
        }

        public string GetVersion(string sitePath, string signature)
        {
            return Open(sitePath, signature).Version;
        }

        // An import names its asset by AssetId, or by AssetNumber (house PlanNo or job Number) when AssetId is 0.
        private static bool ResolveAsset(Site site, SharedBIMImport import)
        {
            if (import.AssetType == "Job")
            {
                SharedJob job = site.Jobs.FirstOrDefault(j => import.AssetId > 0 ? j.Id == import.AssetId : j.Number == import.AssetNumber);
                if (job == null)
                {
                    return false;
                }
                import.AssetId = job.Id;
                import.AssetNumber = job.Number;
                return true;
            }

            SharedHouse house = site.Houses.FirstOrDefault(h => import.AssetId > 0 ? h.HouseId == import.AssetId : h.PlanNo == import.AssetNumber);
            if (house == null)
            {
                return false;
            }
            import.AssetId = house.HouseId;
            import.AssetNumber = house.PlanNo;
            return true;
        }

        private static int HouseIdOf(Site site, SharedBIMImport import)
        {
            if (import.AssetType == "Job")
            {
                SharedJob job = site.Jobs.FirstOrDefault(j => j.Id == import.AssetId);
                return job == null ? 0 : job.HouseId;
            }
            return import.AssetId;
        }

        private static Site Open(string sitePath, string signature)
        {
            Site site = Load(sitePath);
            if (string.IsNullOrEmpty(signature) || !site.Users.Any(u => u.Signature == signature))
            {
                throw new Exception("invalid signature");
            }
            return site;
        }

        private static string SiteFile(string sitePath)
        {
            string file = string.IsNullOrWhiteSpace(sitePath) ? null : Path.Combine(sitePath, SiteFileName);
            if (file == null || !File.Exists(file))
            {
                throw new Exception("Pipeline site not found: " + sitePath);
            }
            return file;
        }

        private static Site Load(string sitePath)
        {
            return JsonConvert.DeserializeObject<Site>(File.ReadAllText(SiteFile(sitePath)), jsonSettings) ?? new Site();
        }

        private static void Save(string sitePath, Site site)
        {
            File.WriteAllText(SiteFile(sitePath), JsonConvert.SerializeObject(site, jsonSettings));
        }

        private static T Copy<T>(T value)
        {
            return JsonConvert.DeserializeObject<T>(JsonConvert.SerializeObject(value, jsonSettings), jsonSettings);
        }

        private static int ToInt(string text)
        {
            int.TryParse(text, out int value);
            return value;
        }
    }
}
