/*
 * Stores, for each terminal command type, the set of parameter ids unlocked for it in chapter data
 * under the CustomAvailableCommands key, in a dictionary keyed by the enum value's name.
 * AddCustomAvailableCommands reads that dictionary, merges new parameters into it, stores it back
 * and only then raises the unlock notification. GetCurrentCustomAvailableCommands reads the same
 * dictionary and parses its string keys back into enum values. Both work on the shared instance,
 * which loads chapter data the first time it is accessed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Event;
using SODefinitions;
using TerminalSO = SODefinitions.TerminalSO;
using UnityEngine;

namespace Progress.SaveData.ShowcaseDemo
{
    /// <summary>
    /// Wrapper around one command's parameter ids, kept as a set so that merging repeated ids
    /// leaves only one copy of each.
    /// </summary>
    [System.Serializable]
    public class CustomAvailableCommandsPersistence
    {
        public HashSet<string> CommandParameterIds;
    
        public CustomAvailableCommandsPersistence(HashSet<string> parameterIds)
        {
            CommandParameterIds = parameterIds;
        }
        
        public CustomAvailableCommandsPersistence()
        {
            CommandParameterIds = new HashSet<string>();
        }
    }
    public class ShowcaseDemoPersistenceRepository : IChapterPersistenceRepository
    {
        public DEUser PersistenceRepositoryUser => DEUser.ShowcaseDemoUser;
        public DEChapter PersistenceRepositoryChapter => DEChapter.ShowcaseDemo;
        Dictionary<string, object> IChapterPersistenceRepository.ChapterData { get; set; }
        public bool IsLoaded { get; set; }
        /// <summary>
        /// Set by the first access to Instance, after which every access returns this same object
        /// and its loaded chapter data.
        /// </summary>
        private static ShowcaseDemoPersistenceRepository instance;
        public static ShowcaseDemoPersistenceRepository Instance
        {
            get
            {
                if (instance != null)
                    return instance;

                // Chapter data is loaded before the instance is handed out, so the first caller
                // already reads stored values.
                instance = new ShowcaseDemoPersistenceRepository();
                (instance as IChapterPersistenceRepository).LoadChapterData();

                return instance;
            }
        }

        /// <summary>
        /// Example: if the stored entry for command X holds {a} and the input maps X to [a, b], the
        /// entry becomes {a, b}. A command type not yet stored gets a new entry built from its
        /// list.
        /// </summary>
        public void AddCustomAvailableCommands(Dictionary<TerminalSO.TerminalCommandType, List<string>> commandAndParameters)
        {
            var availableCommandParameters = GetCurrentCustomAvailableCommandsPersistence();
            foreach (var commandPair in commandAndParameters)
            {
                if(availableCommandParameters.TryGetValue(commandPair.Key.ToString(), out var existingParameters))
                {
                    existingParameters.CommandParameterIds.UnionWith(commandPair.Value);
                    continue;
                }
                
                
                // Copies the input list into a new set, so later changes to the caller's list do
                // not reach the stored data.
                availableCommandParameters[commandPair.Key.ToString()] = 
                    new CustomAvailableCommandsPersistence(new HashSet<string>(commandPair.Value));
            }
            (this as IChapterPersistenceRepository).StoreData(
                DEShowcaseDemoPersistenceKeys.CustomAvailableCommands.ToString(), 
                availableCommandParameters);
            
            // Listeners are notified only after the merged dictionary has been stored, so a
            // listener that reads the commands sees the update.
            DETerminalEvent.Sender.NotifyDidUnlockCommands();
        }
        
        public Dictionary<TerminalSO.TerminalCommandType, List<string>> GetCurrentCustomAvailableCommands()
        {
            var availableCommands = GetCurrentCustomAvailableCommandsPersistence();
            var resultCommands = new Dictionary<TerminalSO.TerminalCommandType, List<string>>();
            
            foreach (var commandPair in availableCommands)
            {
                // A stored key that no longer parses as a command type is logged and skipped
                // instead of failing the whole read. The order of each returned list comes from a
                // HashSet and is not guaranteed.
                if (Enum.TryParse<TerminalSO.TerminalCommandType>(commandPair.Key, out var commandType))
                {
                    resultCommands[commandType] = commandPair.Value.CommandParameterIds.ToList();
                }
                else
                {
                    Debug.LogWarning($"Invalid TerminalCommandType key: {commandPair.Key}");
                }
            }
            
            return resultCommands;
        }

        /// <summary>
        /// The one place both public methods read the stored dictionary from, keyed by the
        /// CustomAvailableCommands enum name.
        /// </summary>
        Dictionary<string, CustomAvailableCommandsPersistence> GetCurrentCustomAvailableCommandsPersistence()
        {
            return (this as IChapterPersistenceRepository)
                .GetData<Dictionary<string, CustomAvailableCommandsPersistence>>(
                    DEShowcaseDemoPersistenceKeys.CustomAvailableCommands.ToString());
        }
    }
}
