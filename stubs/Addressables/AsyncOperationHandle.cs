// Stand-in for Unity ResourceManagement: async operations and their handles (completed synchronously).
using System;
using System.Collections;
using System.Threading.Tasks;

namespace UnityEngine.ResourceManagement.AsyncOperations
{
    public enum AsyncOperationStatus
    {
        None,
        Succeeded,
        Failed
    }

    internal interface IAsyncOperation
    {
        object ResultObject { get; }
        bool IsDone { get; }
        int Version { get; }
        void Release();
    }

    public partial class AsyncOperationBase<TObject> : IAsyncOperation
    {
        internal TObject m_Result;
        internal AsyncOperationStatus m_Status;
        internal Exception m_Exception;
        internal bool m_IsDone;
        internal float m_Percent;
        internal int m_Version;
        internal string m_DebugName = string.Empty;
        internal Action<object> m_Completed;
        internal Action<object> m_Destroyed;
        internal TaskCompletionSource<TObject> m_Tcs;
        public bool IsDone => m_IsDone;
        object IAsyncOperation.ResultObject => m_Result;
        int IAsyncOperation.Version => m_Version;

        void IAsyncOperation.Release() => Release();

        internal void Complete(TObject result, bool success, Exception exception)
        {
            if (m_IsDone)
            {
                return;
            }
            m_Result = result;
            m_Status = success ? AsyncOperationStatus.Succeeded : AsyncOperationStatus.Failed;
            m_Exception = exception;
            m_IsDone = true;
            m_Percent = 1f;
            m_Tcs?.TrySetResult(result);
            Action<object> callbacks = m_Completed;
            m_Completed = null;
            callbacks?.Invoke(this);
        }

        /// <summary>
        /// One call bumps the version and so invalidates every handle at once, with no reference
        /// count, unlike ResourceManager, which destroys an operation only when its count reaches
        /// zero.
        /// </summary>
        internal void Release()
        {
            m_Version++;
            Action<object> destroyed = m_Destroyed;
            m_Destroyed = null;
            destroyed?.Invoke(this);
        }

        internal Task<TObject> GetTask()
        {
            if (m_Tcs == null)
            {
                m_Tcs = new TaskCompletionSource<TObject>();
                if (m_IsDone)
                {
                    m_Tcs.TrySetResult(m_Result);
                }
            }
            return m_Tcs.Task;
        }
    }

    public partial struct AsyncOperationHandle<TObject> : IEnumerator, IEquatable<AsyncOperationHandle<TObject>>
    {
        internal readonly AsyncOperationBase<TObject> m_Operation;
        private readonly int m_Version;

        internal AsyncOperationHandle(AsyncOperationBase<TObject> operation)
        {
            m_Operation = operation;
            m_Version = operation != null ? operation.m_Version : 0;
        }

        internal AsyncOperationBase<TObject> Operation
        {
            get
            {
                if (!IsValid())
                {
                    throw new Exception("Attempting to use an invalid operation handle");
                }
                return m_Operation;
            }
        }

        public bool IsValid() => m_Operation != null && m_Operation.m_Version == m_Version;
        public TObject Result => Operation.m_Result;
        public AsyncOperationStatus Status => Operation.m_Status;
        public bool IsDone => !IsValid() || m_Operation.m_IsDone;
        public Exception OperationException => Operation.m_Exception;
        public string DebugName => IsValid() ? m_Operation.m_DebugName : "InvalidHandle";
        public Task<TObject> Task => Operation.GetTask();

        public event Action<AsyncOperationHandle<TObject>> Completed
        {
            add
            {
                AsyncOperationBase<TObject> op = Operation;
                if (op.m_IsDone)
                {
                    value?.Invoke(this);
                    return;
                }
                AsyncOperationHandle<TObject> self = this;
                op.m_Completed += _ => value(self);
            }
            // Removing a handler does nothing in this stub, unlike Addressables, which
            // unsubscribes it.
            remove { }
        }

        public static implicit operator AsyncOperationHandle(AsyncOperationHandle<TObject> handle)
        {
            return new AsyncOperationHandle(handle.m_Operation, handle.m_Version, typeof(TObject));
        }

        public bool Equals(AsyncOperationHandle<TObject> other) => m_Operation == other.m_Operation && m_Version == other.m_Version;
        public override bool Equals(object obj) => obj is AsyncOperationHandle<TObject> other && Equals(other);
        public override int GetHashCode() => m_Operation == null ? 0 : m_Operation.GetHashCode() * 17 + m_Version;

        bool IEnumerator.MoveNext() => !IsDone;
        object IEnumerator.Current => IsValid() ? m_Operation.m_Result : null;
        void IEnumerator.Reset() { }
    }

    public partial struct AsyncOperationHandle : IEnumerator, IEquatable<AsyncOperationHandle>
    {
        internal readonly IAsyncOperation m_Operation;
        private readonly int m_Version;
        private readonly Type m_ResultType;

        internal AsyncOperationHandle(IAsyncOperation operation, int version, Type resultType)
        {
            m_Operation = operation;
            m_Version = version;
            m_ResultType = resultType;
        }

        private IAsyncOperation Op
        {
            get
            {
                if (!IsValid())
                {
                    throw new Exception("Attempting to use an invalid operation handle");
                }
                return m_Operation;
            }
        }

        public bool IsValid() => m_Operation != null && m_Operation.Version == m_Version;
        public object Result => Op.ResultObject;
        public bool IsDone => !IsValid() || m_Operation.IsDone;

        internal void ReleaseOperation()
        {
            if (IsValid())
            {
                m_Operation.Release();
            }
        }

        public bool Equals(AsyncOperationHandle other) => m_Operation == other.m_Operation && m_Version == other.m_Version;
        public override bool Equals(object obj) => obj is AsyncOperationHandle other && Equals(other);
        public override int GetHashCode() => m_Operation == null ? 0 : m_Operation.GetHashCode() * 17 + m_Version;

        bool IEnumerator.MoveNext() => !IsDone;
        object IEnumerator.Current => IsValid() ? Result : null;
        void IEnumerator.Reset() { }
    }
}

namespace UnityEngine.ResourceManagement
{
    public partial class ResourceManager
    {
    }
}
