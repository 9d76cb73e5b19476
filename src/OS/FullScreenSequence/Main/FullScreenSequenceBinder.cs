/*
 * Base for sequence step providers. Subclasses register named asynchronous steps in a string-keyed
 * table, and RunBinding awaits the step with the given key. An unknown key completes at once and
 * does nothing.
 */
using System;
using System.Collections.Generic;
using Cysharp.Threading.Tasks;
using UnityEngine;

namespace OS.FullScreenSequence.Main {
    public class FullScreenSequenceBinder : MonoBehaviour {
        protected Dictionary<string, Func<UniTask>> bindings = new Dictionary<string, Func<UniTask>>();

        public virtual void AddBindings() {

        }

        public async UniTask RunBinding(string bindingId) {
            if (bindings.TryGetValue(bindingId, out var binding)) {
                await binding();
            }
        }
    }
}
