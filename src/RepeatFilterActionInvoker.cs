/*
 * Throttles actions. Every received action becomes the latest one, but it runs immediately only
 * when spanSecs have passed since the last run. Invoke runs the latest stored action, so a
 * held-back action can still run.
 */
using Lib.Base;
using System;
using System.Timers;

namespace Lib.Transfer
{
    public class RepeatFilterActionInvoker
    {

        private System.Action _lastAction;

        private DateTime _lastTime = DateTime.MinValue;
        private readonly int _spanSecs;

        public RepeatFilterActionInvoker(int spanSecs = 1)
        {
            _spanSecs = spanSecs;
        }


        /// <summary>
        /// With a span of 1, actions received at 0.0s, 0.4s and 1.1s run the first and the third;
        /// the second is only stored.
        /// </summary>
        public void ReceiveAction(System.Action action)
        {
            _lastAction = action;
            var curr = DateTime.Now;
            if ((curr - _lastTime).TotalSeconds >= this._spanSecs)
            {
                _lastTime = curr;
                _lastAction.Invoke();
            }
        }

        public void Invoke()
        {
            _lastAction?.Invoke();
        }


    }
}
