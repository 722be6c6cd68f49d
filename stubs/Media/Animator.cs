// Stand-in for the Unity engine: Animator (parameters only; nothing is animated).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Animator : Behaviour
    {
        private Dictionary<string, bool> bools;
        private Dictionary<string, List<Action>> triggerListeners;

        public string LastTrigger { get; private set; }

        public void SetTrigger(string name)
        {
            LastTrigger = name;
            if (triggerListeners == null || !triggerListeners.TryGetValue(name, out List<Action> list))
            {
                return;
            }
            foreach (Action callback in list.ToArray())
            {
                try
                {
                    callback();
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                }
            }
        }

        public void SetBool(string name, bool value)
        {
            bools ??= new Dictionary<string, bool>();
            bools[name] = value;
        }

        public bool GetBool(string name)
        {
            return bools != null && bools.TryGetValue(name, out bool v) && v;
        }

        // Stands in for the animation events of the real animations: the scene attaches the
        // callback that the animation of this trigger would call.
        public void AddTriggerListener(string trigger, Action callback)
        {
            triggerListeners ??= new Dictionary<string, List<Action>>();
            if (!triggerListeners.TryGetValue(trigger, out List<Action> list))
            {
                triggerListeners[trigger] = list = new List<Action>();
            }
            list.Add(callback);
        }
    }
}
