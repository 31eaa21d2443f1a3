namespace Recorder.Plugins
{
    /// <summary>
    /// Holds a COM-style object and releases it through a caller-supplied deleter when disposed or
    /// finalized.
    /// </summary>
    public class ComObjectWrapper<_ComType> : DisposableBase
        where _ComType : class
    {
        public delegate int DeleterType(_ComType instance);

        public ComObjectWrapper(_ComType node, DeleterType deleter)
        {
            _objectInstance = node;
            _objectDeleter = deleter;
        }

        public _ComType Instance => _objectInstance;

        protected override void DisposeUnmanagedResources()
        {
            if (_objectInstance != null && _objectDeleter != null)
            {
                // The reference is dropped only when the deleter returns zero or less, read as a
                // count of remaining references; a positive result keeps the instance reachable
                // through Instance.
                if (_objectDeleter.Invoke(_objectInstance) <= 0)
                {
                    _objectInstance = null;
                }
            }
        }

        private _ComType _objectInstance;

        protected readonly DeleterType _objectDeleter;
    }
}
