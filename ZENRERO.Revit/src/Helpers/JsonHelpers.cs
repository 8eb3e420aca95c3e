using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using Newtonsoft.Json;

namespace ZENRERO.Revit.Helpers
{
    /// <summary>
    /// Shared steps of the Settings window's JSON imports: read a file's list, keep the items the
    /// user picked, create the new ones and offer to overwrite the ones that differ.
    /// </summary>
    public static class JsonHelpers
    {
        /// <summary>
        /// Reads a JSON array into a collection. A "null" document gives an empty collection; text
        /// that is not valid JSON for T throws to the caller.
        /// </summary>
        public static ObservableCollection<T> DeserializeObservableCollection<T>(string json)
        {
            Logger.LogDebug("JsonHelpers.DeserializeObservableCollection");

            ObservableCollection<T> items = JsonConvert.DeserializeObject<ObservableCollection<T>>(json);
            if (items == null)
            {
                return new ObservableCollection<T>();
            }
            return items;
        }

        /// <summary>
        /// Creates every incoming item whose key is not in the existing list yet, and adds it to
        /// that list, so a key repeated inside the import is created only once. Items whose key
        /// is already present are dropped.
        /// </summary>
        public static void AddDistinctBy<T, TKey>(IEnumerable<T> incoming, ObservableCollection<T> existing, Func<T, TKey> key, Action<T> create)
        {
            Logger.LogDebug("JsonHelpers.AddDistinctBy");

            HashSet<TKey> keys = new HashSet<TKey>(existing.Select(key));
            foreach (T item in incoming.ToList())
            {
                if (keys.Add(key(item)))
                {
                    create(item);
                    existing.Add(item);
                }
            }
        }

        /// <summary>
        /// Shows the category dialog and copies into target the source items of every category the
        /// user ticks. With hasChildrenCheck the dialog lists only categories that have at least one
        /// source item. A cancelled dialog leaves target unchanged.
        /// </summary>
        public static void SelectCategoriesAndAdd<TAlias, TCat>(ObservableCollection<TAlias> source, ObservableCollection<TAlias> target, ObservableCollection<TCat> categories, Func<IEnumerable<TCat>, Window> makeDialog, Func<TCat, bool> isChecked, Func<TCat, IEnumerable<TAlias>> aliasesFor, bool hasChildrenCheck = false)
        {
            Logger.LogDebug("JsonHelpers.SelectCategoriesAndAdd");

            if (source == null || source.Count == 0 || categories == null)
            {
                return;
            }

            List<TCat> offered = categories.ToList();
            if (hasChildrenCheck)
            {
                offered = offered.Where(cat => aliasesFor(cat).Any()).ToList();
            }
            if (offered.Count == 0)
            {
                return;
            }

            Window dialog = makeDialog(offered);
            if (dialog.ShowDialog() == true)
            {
                foreach (TCat cat in offered)
                {
                    if (isChecked(cat))
                    {
                        foreach (TAlias alias in aliasesFor(cat))
                        {
                            target.Add(alias);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// For each incoming item: a key not yet in the existing list is created, its stored id is
        /// looked up and set, and it is added to that list; a known key whose full value differs is
        /// put in toOverwrite for the caller to prompt about; an item equal in full is skipped.
        /// </summary>
        public static void AddDistinctOrCollectOverwrite<T, TKey, TFull>(IEnumerable<T> incoming, ObservableCollection<T> existing, ObservableCollection<T> toOverwrite, Func<T, TKey> key, Func<T, TFull> fullKey, Action<T> create, Func<T, int> lookupId, Action<T, int> setId)
        {
            Logger.LogDebug("JsonHelpers.AddDistinctOrCollectOverwrite");

            foreach (T item in incoming.ToList())
            {
                TKey itemKey = key(item);
                if (!existing.Any(e => EqualityComparer<TKey>.Default.Equals(key(e), itemKey)))
                {
                    create(item);
                    setId(item, lookupId(item));
                    existing.Add(item);
                    continue;
                }

                TFull itemFull = fullKey(item);
                if (!existing.Any(e => EqualityComparer<TFull>.Default.Equals(fullKey(e), itemFull)))
                {
                    toOverwrite.Add(item);
                }
            }
        }

        /// <summary>
        /// Asks once whether the incoming items may overwrite the existing items with the same key.
        /// On Yes, copy(existing, incoming) and save(existing) run for each match; on No nothing
        /// changes. Nothing is asked when there is nothing to overwrite.
        /// </summary>
        public static void PromptAndApplyOverwrites<T, TKey>(ObservableCollection<T> incoming, ObservableCollection<T> existing, Func<T, TKey> key, Action<T, T> copy, Action<T> save, string title, string message)
        {
            Logger.LogDebug("JsonHelpers.PromptAndApplyOverwrites");

            if (incoming.Count == 0)
            {
                return;
            }

            MessageBoxResult result = MessageBox.Show("(" + incoming.Count + ") " + message + " Overwrite them with the imported values?", title, MessageBoxButton.YesNo, MessageBoxImage.Question);
            if (result != MessageBoxResult.Yes)
            {
                return;
            }

            foreach (T item in incoming)
            {
                TKey itemKey = key(item);
                foreach (T match in existing.Where(e => EqualityComparer<TKey>.Default.Equals(key(e), itemKey)).ToList())
                {
                    copy(match, item);
                    save(match);
                }
            }
        }
    }
}
