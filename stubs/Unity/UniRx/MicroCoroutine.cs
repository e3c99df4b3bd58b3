// Stand-in for UniRx.InternalUtil.MicroCoroutine: steps plain IEnumerator routines once per Run.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UniRx.InternalUtil
{
    public class MicroCoroutine
    {
        private readonly Action<Exception> _unhandledExceptionCallback;
        private readonly List<IEnumerator> _routines = new List<IEnumerator>();
        private readonly List<IEnumerator> _added = new List<IEnumerator>();
        private bool _running;

        public MicroCoroutine(Action<Exception> unhandledExceptionCallback)
        {
            _unhandledExceptionCallback = unhandledExceptionCallback;
        }

        public void AddCoroutine(IEnumerator enumerator)
        {
            if (_running) _added.Add(enumerator);
            else _routines.Add(enumerator);
        }

        // Routines added while running start on the next Run.
        public void Run()
        {
            _running = true;
            try
            {
                for (var i = 0; i < _routines.Count; i++)
                {
                    var routine = _routines[i];
                    bool alive;
                    try
                    {
                        alive = routine.MoveNext();
                    }
                    catch (Exception e)
                    {
                        alive = false;
                        _unhandledExceptionCallback(e);
                    }
                    if (!alive) _routines[i] = null;
                }
            }
            finally
            {
                _running = false;
                _routines.RemoveAll(r => r == null);
                _routines.AddRange(_added);
                _added.Clear();
            }
        }
    }
}
