/*
 * Pizarro dialogue data: a list wrapper, a resolved dialogue holding text and two options, and the
 * keyed dialogue struct that looks those strings up in the pizarro_dialogue_contents table. When
 * several dialogue keys exist one is picked at random; blank keys resolve to null.
 */
using System;
using System.Collections.Generic;
using Cysharp.Threading.Tasks;
using Event;
using Files;
using Program;
using Program.Pizarro;
using Sirenix.OdinInspector;
using Sirenix.Utilities;
using UnityEngine;
using Utils;
using Windows;
using Progress;
using UnityEngine.Events;
using UnityEngine.UI;

namespace Models {
    public class DEPizarroDialogueList {
        public List<DEPizarroDialogue> dialogueList;
    }

    public class DELocalizedPizarroDialogue {
        public string locId;
        public string dialogueText;
        public string firstOption;
        public string secondOption;
    }

    public struct DEPizarroDialogue {
        private const string PizzaroLocalizationTable = "pizarro_dialogue_contents";
        public string dialogueId;
        public string[] dialogLocKeys;
        public string[] dialogueText;
        public string option1TextLocKey;
        public string option2TextLocKey;

        public async UniTask<string> GetDialogueText() {
            // dialogLocKeys must hold at least one key: with one it is used directly, otherwise
            // Next(0, Length) picks an index below Length, e.g. 3 keys give 0, 1 or 2.
            if (dialogLocKeys.Length == 1) {
                return await LoadPizarroDialogueLocalizedText(dialogLocKeys[0]);
            }
            
            // Select randomly
            System.Random rnd = new System.Random();
            return await LoadPizarroDialogueLocalizedText(dialogLocKeys[rnd.Next(0, dialogLocKeys.Length)]);
        }

        public async UniTask<DELocalizedPizarroDialogue> GetLocalizedPizarroDialogue() {
            // The three lookups run one after another, not in parallel.
            return new DELocalizedPizarroDialogue() {
                locId = dialogueId,
                dialogueText = await GetDialogueText(),
                firstOption = await LoadPizarroDialogueLocalizedText(option1TextLocKey),
                secondOption = await LoadPizarroDialogueLocalizedText(option2TextLocKey),
            };
        }

        public static async UniTask<string> LoadPizarroDialogueLocalizedText(string dialogueLocKey) {
            if (dialogueLocKey.IsNullOrWhitespace()) {
                return null;
            }

            var localizedText = await LocalizationUtils.GetSoftwareLocalizedString(PizzaroLocalizationTable, dialogueLocKey);
            // A missing translation is only logged; the null or blank result is still returned to
            // the caller.
            if (localizedText.IsNullOrWhitespace()) {
                Debug.LogWarning($"LocKey: {dialogueLocKey} not found in Table: {PizzaroLocalizationTable}");
            }
            
            return localizedText;
        }
    }
}
