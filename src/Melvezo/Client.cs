/*
 * Routes message objects to handlers chosen by the message's exact runtime type and an optional
 * name key. Dispatcher keeps one HandlerGroup per message type. The group is built on first
 * registration and dropped when its last handler is unregistered. Handlers are registered either
 * as explicit delegates or by scanning an object's methods for HandlerAttribute. A dispatch stamps
 * the names onto the message, pushes it on a stack for diagnostics, and lets the group run named
 * and then unnamed handlers until a bool-returning handler returns true. SyncMessageQueue lets any
 * thread hand messages over under a lock, and they are dispatched later when the queue is drained.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

namespace Melvezo
{
    /// <summary>
    /// Lets Dispatcher keep groups for different message types in one dictionary without knowing T.
    /// Names and handlers are untyped objects, and each group casts them itself.
    /// </summary>
    public interface IHandlerGroup
    {
        System.Type HandleType { get; }
        int HandlerCount { get; }
        bool Handle(MessageBase message);
        bool Register(object name, object handler, int priority);
        bool Unregister(object name, object handler, int priority);
        void Dump();
        void Dump(object name);
    }

    /// <summary>
    /// Holds the handlers for one message type T, split into unnamed handlers and per-name lists
    /// keyed by any object under dictionary equality. A name key exists only while its list is
    /// non-empty, because DoUnregister removes empty lists.
    /// </summary>
    public class HandlerGroup<T> : IHandlerGroup where T : MessageBase
    {
        /// <summary>
        /// Wraps one registered delegate. Only the fields whose delegate type the handler converts
        /// to are set, and the others stay null.
        /// </summary>
        private class HandlerInfo
        {
            /// <summary>
            /// Action handlers never stop further handlers, while Func handlers stop them by
            /// returning true. The General pair accept MessageBase, so one method can serve several
            /// message types.
            /// </summary>
            private System.Action<T> Handler;
            private System.Func<T, bool> ChainHandler;

            private System.Action<MessageBase> GeneralHandler;
            private System.Func<MessageBase, bool> GeneralChainHandler;

            public int Priority;

            /// <summary>
            /// The handler is tried against all four delegate types with as, so an unsupported type
            /// leaves every field null instead of throwing. Register and Unregister reject that
            /// case through IsHandlerAssigned.
            /// </summary>
            public HandlerInfo(object handler, int priority)
            {
                Handler = handler as System.Action<T>;
                ChainHandler = handler as System.Func<T, bool>;
                GeneralHandler = handler as System.Action<MessageBase>;
                GeneralChainHandler = handler as System.Func<MessageBase, bool>;

                Priority = priority;
            }

            public bool IsHandlerAssigned()
            {
                if(Handler != null) return true;
                if(ChainHandler != null) return true;
                if(GeneralHandler != null) return true;
                if(GeneralChainHandler != null) return true;

                return false;
            }

            /// <summary>
            /// Checks the fields in a fixed order and runs only the first one that is set. The
            /// final branch assumes GeneralChainHandler is set, which holds because only infos that
            /// pass IsHandlerAssigned are stored.
            /// </summary>
            public bool Handle(T message)
            {
                if(Handler != null)
                {
                    Handler(message);
                    return false;
                }
                else if(ChainHandler != null)
                {
                    return ChainHandler(message);
                }
                else if(GeneralHandler != null)
                {
                    GeneralHandler(message);
                    return false;
                }
                else
                {
                    return GeneralChainHandler(message);
                }
            }

            /// <summary>
            /// Delegate equality compares target and method, so a freshly created delegate for the
            /// same method and object matches the stored one. That lets Unregister and
            /// UnregisterMethods find entries without the original instance. The priority must
            /// match too, so unregistering with a different priority finds nothing.
            /// </summary>
            public bool Equals(HandlerInfo other)
            {
                return this.Handler == other.Handler
                    && this.ChainHandler == other.ChainHandler
                    && this.GeneralHandler == other.GeneralHandler
                    && this.GeneralChainHandler == other.GeneralChainHandler
                    && this.Priority == other.Priority;
            }

            /// <summary>
            /// Formats as TargetType.Method / priority for the dump logs, using whichever delegate
            /// Handle would run.
            /// </summary>
            public string DumpString()
            {
                if(Handler != null)
                {
                    return Handler.Target.GetType().Name + "." + Handler.Method.Name + " / " + Priority;
                }
                else if(ChainHandler != null)
                {
                    return ChainHandler.Target.GetType().Name + "." + ChainHandler.Method.Name + " / " + Priority;
                }
                else if(GeneralHandler != null)
                {
                    return GeneralHandler.Target.GetType().Name + "." + GeneralHandler.Method.Name + " / " + Priority;
                }
                else
                {
                    return GeneralChainHandler.Target.GetType().Name + "." + GeneralChainHandler.Method.Name + " / " + Priority;
                }
            }
        }

        /// <summary>
        /// Unnamed handlers, run for every dispatch of T unless a named handler stops it first.
        /// </summary>
        List<HandlerInfo> generalHandlerInfoes = new List<HandlerInfo>();
        /// <summary>
        /// Lists reached only when the dispatched message's First equals the key.
        /// </summary>
        Dictionary<object, List<HandlerInfo>> nameToHandlerInfoes = new Dictionary<object, List<HandlerInfo>>();

        public System.Type HandleType { get { return typeof(T); } }
        /// <summary>
        /// Counts unnamed handlers plus distinct names, not the handlers under those names. Because
        /// empty name lists are removed, the count is zero exactly when no handler remains, which
        /// is all Dispatcher.DoUnregister relies on.
        /// </summary>
        public int HandlerCount { get { return generalHandlerInfoes.Count + nameToHandlerInfoes.Count; } }

        /// <summary>
        /// Handlers for the message's name run first, in priority order. Unnamed handlers run only
        /// if no named handler returned true. The return value says whether any handler was found,
        /// not whether one consumed the message. Each list is copied first, so a handler may
        /// register or unregister handlers of this type while it runs.
        /// </summary>
        public bool Handle(MessageBase message)
        {
            // Dispatcher looks groups up by the message's exact type, so on that path this cast
            // does not yield null.
            T castedMessage = message as T;
            bool hasHandlers = false;
            bool handled = false;

            if(message.First != null)
            {
                var infoes = nameToHandlerInfoes.GetOrDefault(message.First);
                if(infoes != null)
                {
                    foreach(var info in infoes.ToArray())
                    {
                        hasHandlers = true;
                        // handled is overwritten for each handler, so a chain handler returning
                        // false lets the next one run. Example: named handlers at 1000 (an Action)
                        // and 2000 (a Func returning true) plus one unnamed handler. The Action
                        // runs, the Func stops the loop, the unnamed handler is skipped, and
                        // Handle returns true.
                        handled = info.Handle(castedMessage);
                        if(handled)
                            break;
                    }
                }
            }

            if(handled == false)
            {
                foreach(var info in generalHandlerInfoes.ToArray())
                {
                    hasHandlers = true;
                    handled = info.Handle(castedMessage);
                    if(handled)
                        break;
                }
            }

            // False only when neither list had an entry for this message.
            return hasHandlers;
        }

        /// <summary>
        /// Builds a HandlerInfo just to classify the delegate. A handler that fits none of the four
        /// delegate types is refused with false and nothing is stored. Duplicates are not checked,
        /// so registering the same delegate twice stores two entries that both run.
        /// </summary>
        public bool Register(object name, object handler, int priority)
        {
            HandlerInfo info = new HandlerInfo(handler, priority);

            if(info.IsHandlerAssigned() == false)
            {
                return false;
            }

            DoRegister(name, info);
            return true;
        }

        /// <summary>
        /// Builds a comparison HandlerInfo from the same arguments, matched against stored entries
        /// through HandlerInfo.Equals.
        /// </summary>
        public bool Unregister(object name, object handler, int priority)
        {
            HandlerInfo info = new HandlerInfo(handler, priority);

            if(info.IsHandlerAssigned() == false)
            {
                return false;
            }

            return DoUnregister(name, info);
        }

        /// <summary>
        /// Logs the unnamed handlers first, then every named handler with its key.
        /// </summary>
        public void Dump()
        {
            Debug.Log("  HandlerGroup.Dump(): GeneralHandler:" + generalHandlerInfoes.Count + " NameCount: " +  nameToHandlerInfoes.Count);

            foreach(var info in generalHandlerInfoes)
            {
                Debug.Log("    General:  " + info.DumpString());
            }

            foreach(var kv in nameToHandlerInfoes)
            {
                foreach(var info in kv.Value)
                {
                    Debug.Log("    " + kv.Key + ": " + info.DumpString());
                }
            }
        }

        /// <summary>
        /// A null name skips the named lookup and reports a named count of zero.
        /// </summary>
        public void Dump(object name)
        {
            List<HandlerInfo> infoes = null;

            if(name != null)
            {
                infoes = nameToHandlerInfoes.GetOrDefault(name);
            }

            Debug.Log("HandlerGroup.Dump(): Name: " + name + " NameHandler: " + (infoes != null ? infoes.Count : 0));
            if(infoes != null)
            {
                foreach(var kv in nameToHandlerInfoes)
                {
                    foreach(var info in kv.Value)
                    {
                        Debug.Log("  " + kv.Key + ": " + info.DumpString());
                    }
                }
            }

            // Unnamed handlers are logged whatever name was given.
            Debug.Log("HandlerGroup.Dump(): GeneralHandler:" + generalHandlerInfoes.Count);
            foreach(var info in generalHandlerInfoes)
            {
                Debug.Log("  General:  " + info.DumpString());
            }
        }

        /// <summary>
        /// A null name selects the unnamed list; otherwise the name's list is created on first use.
        /// </summary>
        private bool DoRegister(object name, HandlerInfo info)
        {
            var infoes = generalHandlerInfoes;

            if(name != null)
            {
                infoes = nameToHandlerInfoes.GetOrDefault(name);

                if(infoes == null)
                {
                    infoes = new List<HandlerInfo>();
                    nameToHandlerInfoes.Add(name, infoes);
                }
            }
            
            // The predicate is true for entries with a strictly higher priority number, so an
            // entry with equal priority never matches it. InsertOrAdd uses it to place the new
            // entry among the existing ones, keeping each list in the order Handle walks.
            infoes.InsertOrAdd(info, (x) => {return x.Priority > info.Priority;});

            return true;
        }

        /// <summary>
        /// Returns false when the name has no list or no entry matches. Only the first match is
        /// removed, so a handler registered twice needs two calls.
        /// </summary>
        private bool DoUnregister(object name, HandlerInfo handlerInfo)
        {
            var infoes = generalHandlerInfoes;

            if(name != null)
            {
                infoes = nameToHandlerInfoes.GetOrDefault(name);

                if(infoes == null) return false;
            }

            int matchIndex = infoes.FindIndex((x) => x.Equals(handlerInfo));

            if(matchIndex == -1) return false;

            infoes.RemoveAt(matchIndex);

            // Drops the key once its list empties, which keeps HandlerCount at zero when nothing
            // remains. The unnamed list stays in place even when empty.
            if(infoes.Count == 0 && name != null)
            {
                nameToHandlerInfoes.Remove(name);
            }

            return true;
        }
    }

    /// <summary>
    /// Maps each exact message type to its HandlerGroup. Lookup uses GetType(), so dispatching a
    /// derived message type does not reach handlers registered for its base type.
    /// </summary>
    public class Dispatcher
    {
        /// <summary>
        /// Group factories, filled by PrepareType or by CreateHandlerGroup's compiled expressions
        /// and reused afterwards.
        /// </summary>
        private Dictionary<System.Type, System.Func<IHandlerGroup>> typeToGroupCreators = new Dictionary<System.Type, System.Func<IHandlerGroup>>();
        private Dictionary<System.Type, IHandlerGroup> typeToHandlerGroups = new Dictionary<System.Type, IHandlerGroup>();
        /// <summary>
        /// Messages currently being dispatched, innermost on top; a handler that dispatches again
        /// pushes another entry. In this class only DumpDispatchStack reads it.
        /// </summary>
        private Stack<MessageBase> runningStack = new Stack<MessageBase>();

        /// <summary>
        /// messageName selects the named handler list, and handlerName is stored on the message as
        /// Second. Returns false when no group exists for the message's exact type.
        /// </summary>
        public bool Dispatch(MessageBase message, object messageName = null, object handlerName = null)
        {
            return DoDispatch(message, messageName, handlerName);
        }

        public bool Query(QueryBase query, object messageName = null, object handlerName = null)
        {
            return DoDispatch(query, messageName, handlerName);
        }

        /// <summary>
        /// Overloads without a priority use 3000, the same default as HandlerAttribute, so plain
        /// Register and Unregister calls pair up.
        /// </summary>
        public bool Register(System.Type type, object handler)
        {
            return DoRegister(type, null, handler, 3000);
        }

        public bool Register(System.Type type, object messageName, object handler)
        {
            return DoRegister(type, messageName, handler, 3000);
        }

        public bool Register(System.Type type, object handler, HandlerPriority priority)
        {
            return DoRegister(type, null, handler, (int)priority);
        }

        public bool Register(System.Type type, object messageName, object handler, HandlerPriority priority)
        {
            return DoRegister(type, messageName, handler, (int)priority);
        }

        public bool Register(System.Type type, object handler, int priority)
        {
            return DoRegister(type, null, handler, priority);
        }

        public bool Register(System.Type type, object messageName, object handler, int priority)
        {
            return DoRegister(type, messageName, handler, priority);
        }

        /// <summary>
        /// Scans instance methods, public and non-public, for HandlerAttribute and registers each
        /// valid one under its parameter type. Invalid methods are logged and skipped, so one bad
        /// method does not stop the rest.
        /// </summary>
        public void RegisterMethods(object target, bool useTargetAsHandlerName = false)
        {
            System.Type classType = target.GetType();
            System.Reflection.MethodInfo[] methodInfoes = classType.GetMethods(System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Public);

            foreach(var methodInfo in methodInfoes)
            {
                var attr = methodInfo.GetAttribute<HandlerAttribute>(false);

                if(attr == null) continue;

                var parameters = methodInfo.GetParameters();

                if(parameters.Length != 1)
                {
                    Debug.LogErrorFormat("Dispatcher.RegisterMethods(): Signature Invalid: {0}.{1}", classType.Name, methodInfo.Name);
                    continue;
                }

                var messageType = parameters[0].ParameterType;
                // IsSubclassOf is false for MessageBase itself, so a handler whose parameter is
                // MessageBase directly is rejected here.
                if(messageType.IsSubclassOf(typeof(MessageBase)) == false)
                {
                    Debug.LogErrorFormat("Dispatcher.RegisterMethods(): Parameter Invalid: {0}.{1}", classType.Name, methodInfo.Name);
                    continue;
                }

                // Null means the method could not be bound to the delegate type chosen from its
                // return type.
                var handler = CreateHandler(target, methodInfo, messageType);
                if(handler == null)
                {
                    Debug.LogErrorFormat("Dispatcher.RegisterMethods(): Signature Invalid: {0}.{1}", classType.Name, methodInfo.Name);
                    continue;
                }

                // The attribute name becomes the group's key. With useTargetAsHandlerName, unnamed
                // methods are keyed by the target object, so they run only for dispatches whose
                // messageName is that object.
                object handlerName = attr.Name;
                if(handlerName == null)
                {
                    if(useTargetAsHandlerName)
                    {
                        handlerName = target;
                    }
                    else
                    {
                        handlerName = null;
                    }
                }

                // Passes the attribute name into DoRegister's messageName slot, so registration
                // and dispatch share one key.
                if(DoRegister(messageType, handlerName, handler, attr.Priority) == false)
                {
                    Debug.LogErrorFormat("Dispatcher.RegisterMethods(): Register Failed: {0}.{1}", classType.Name, methodInfo.Name);
                }
            }
        }

        
        /// <summary>
        /// Must be called with the same name and priority used to register, since
        /// HandlerInfo.Equals compares both.
        /// </summary>
        public bool Unregister(System.Type type, object handler)
        {
            return DoUnregister(type, null, handler, 3000);
        }
        
        public bool Unregister(System.Type type, object messageName, object handler)
        {
            return DoUnregister(type, messageName, handler, 3000);
        }

        public bool Unregister(System.Type type, object handler, HandlerPriority priority)
        {
            return DoUnregister(type, null, handler, (int)priority);
        }

        public bool Unregister(System.Type type, object messageName, object handler, HandlerPriority priority)
        {
            return DoUnregister(type, messageName, handler, (int)priority);
        }

        public bool Unregister(System.Type type, object handler, int oldPriority)
        {
            return DoUnregister(type, null, handler, oldPriority);
        }

        public bool Unregister(System.Type type, object messageName, object handler, int oldPriority)
        {
            return DoUnregister(type, messageName, handler, oldPriority);
        }

        /// <summary>
        /// Mirrors RegisterMethods and must get the same useTargetAsHandlerName, or the keys differ
        /// and each method is logged as failed. It skips the MessageBase check, so a method with
        /// another parameter type finds no group and is also logged as failed.
        /// </summary>
        public void UnregisterMethods(object target, bool useTargetAsHandlerName = false)
        {
            System.Type classType = target.GetType();
            System.Reflection.MethodInfo[] methodInfoes = classType.GetMethods(System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Public);

            foreach(var methodInfo in methodInfoes)
            {
                var attr = methodInfo.GetAttribute<HandlerAttribute>(false);

                if(attr == null) continue;

                var parameters = methodInfo.GetParameters();

                if(parameters.Length != 1) continue;

                var messageType = parameters[0].ParameterType;

                // Delegate equality lets this new delegate match the one RegisterMethods stored.
                var handler = CreateHandler(target, methodInfo, messageType);
                if(handler == null) continue;

                object handlerName = attr.Name;
                if(handlerName == null)
                {
                    if(useTargetAsHandlerName)
                    {
                        handlerName = target;
                    }
                    else
                    {
                        handlerName = null;
                    }
                }

                if(DoUnregister(messageType, handlerName, handler, attr.Priority) == false)
                {
                    Debug.LogErrorFormat("Dispatcher.UnregisterMethods(): Unregister Failed: {0}.{1}", classType.Name, methodInfo.Name);
                }
            }
        }

        /// <summary>
        /// Stores a creator that calls new HandlerGroup&lt;T&gt;() directly, so CreateHandlerGroup
        /// for T skips building and compiling an expression. It has no effect if T already has a
        /// creator, and existing groups are unchanged.
        /// </summary>
        public void PrepareType<T>() where T : MessageBase
        {
            var type = typeof(T);

            var creator = typeToGroupCreators.GetOrDefault(type);
            if(creator == null)
            {
                creator = () => new HandlerGroup<T>();
                typeToGroupCreators.Add(type, creator);
            }
        }

        /// <summary>
        /// Lists the dispatch stack from the innermost message outward, with each message's First
        /// and Second.
        /// </summary>
        public void DumpDispatchStack()
        {
            Debug.Log("Dispatcher.DumpDispatchStack(): " + runningStack.Count);

            foreach(var running in runningStack)
            {
                Debug.LogFormat("  {0} / {1} / {2}", running.GetType().Name, running.First, running.Second);
            }
        }

        public void DumpAllHandlers()
        {
            Debug.Log("Dispatcher.DumpAllHandlers(): TypeCount: " + typeToHandlerGroups.Count);

            foreach(var kv in typeToHandlerGroups)
            {
                Debug.Log("  Type: " + kv.Key.Name);
                kv.Value.Dump();
            }
        }

        /// <summary>
        /// Only the type name is logged when no group exists for that type.
        /// </summary>
        public void DumpHandler(System.Type type, object name = null)
        {
            Debug.Log("Dispatcher.DumpHandler(): " + type.Name);
            var group = typeToHandlerGroups.GetOrDefault(type);
            if(group != null)
            {
                group.Dump(name);
            }
        }

        /// <summary>
        /// First and Second are overwritten on the message object itself, so a message dispatched
        /// again carries the latest names. The push and pop bracket the handler call so the stack
        /// shows nesting while handlers run.
        /// </summary>
        private bool DoDispatch(MessageBase message, object messageName, object handlerName)
        {
            var group = typeToHandlerGroups.GetOrDefault(message.GetType());
            if(group != null)
            {
                message.First = messageName;
                message.Second = handlerName;
                runningStack.Push(message);
                bool result = group.Handle(message);
                runningStack.Pop();
                return result;
            }

            return false;
        }

        /// <summary>
        /// Creates the group on the first registration of a type, before the group decides whether
        /// to accept the handler.
        /// </summary>
        private bool DoRegister(System.Type type, object messageName, object handler, int priority)
        {
            var group = typeToHandlerGroups.GetOrDefault(type);
            if(group == null)
            {
                group = CreateHandlerGroup(type);
                typeToHandlerGroups.Add(type, group);
            }

            return group.Register(messageName, handler, priority);
        }

        /// <summary>
        /// type must derive from MessageBase, or MakeGenericType throws because of HandlerGroup's
        /// constraint. The compiled creator is cached, so the expression is built once per type.
        /// </summary>
        private IHandlerGroup CreateHandlerGroup(System.Type type)
        {
            var creator = typeToGroupCreators.GetOrDefault(type);
            if(creator == null)
            {
                var groupType = typeof(HandlerGroup<>).MakeGenericType(type);
                creator = System.Linq.Expressions.Expression.Lambda<System.Func<IHandlerGroup>>(System.Linq.Expressions.Expression.New(groupType)).Compile();
                typeToGroupCreators.Add(type, creator);
            }

            return creator();
        }

        /// <summary>
        /// Bool-returning methods become Func delegates and all others become Action delegates.
        /// With throwOnBindFailure false, CreateDelegate returns null instead of throwing when
        /// target and method don't fit, and callers treat null as an invalid signature.
        /// </summary>
        private object CreateHandler(object target, System.Reflection.MethodInfo methodInfo, System.Type messageType)
        {
            if(methodInfo.ReturnType == typeof(bool))
            {
                var funcType = typeof(System.Func<,>).MakeGenericType(messageType, methodInfo.ReturnType);
                return System.Delegate.CreateDelegate(funcType, target, methodInfo, false);
            }
            else
            {
                var actionType = typeof(System.Action<>).MakeGenericType(messageType);
                return System.Delegate.CreateDelegate(actionType, target, methodInfo, false);
            }
        }

        /// <summary>
        /// Removes the whole group once it has no handlers. Until the next registration builds a
        /// fresh group, dispatches of that type return false.
        /// </summary>
        private bool DoUnregister(System.Type type, object messageName, object handler, int priority)
        {
            IHandlerGroup group = typeToHandlerGroups.GetOrDefault(type);

            if(group == null) return false;

            bool result = group.Unregister(messageName, handler, priority);

            if(group.HandlerCount == 0)
            {
                typeToHandlerGroups.Remove(type);
            }

            return result;
        }
    }

    /// <summary>
    /// Marks a one-parameter method for RegisterMethods. Name is any object used as the dispatch
    /// key, and Priority defaults to 3000 through the chained constructors.
    /// </summary>
    [System.AttributeUsage(System.AttributeTargets.Method)]
    public class HandlerAttribute : System.Attribute
    {
        public HandlerAttribute() : this(null, 3000) {}
        public HandlerAttribute(object name) : this(name, 3000) {}
        public HandlerAttribute(HandlerPriority priority) : this(null, (int)priority) {}
        public HandlerAttribute(int priority) : this(null, priority) {}
        public HandlerAttribute(object name, HandlerPriority priority) : this(name, (int)priority) {}

        public HandlerAttribute(object name, int priority)
        {
            Name = name;
            Priority = priority;
        }

        private object _Name;
        public object Name { get { return _Name;} private set{_Name = value;} }
        private int _Priority;
        public int Priority { get { return _Priority;} private set{_Priority = value;} }
    }

    /// <summary>
    /// Collects dispatch requests from any thread under a lock and passes them to
    /// GameSystem.Dispatch when drained.
    /// </summary>
    public class SyncMessageQueue
    {
        public class DispatchArguments
        {
            public MessageBase Message;
            public object MessageName;
            public object HandlerName;
        }

        private System.Object lockObject = new System.Object();
        private Queue<DispatchArguments> queue = new Queue<DispatchArguments>();

        /// <summary>
        /// The arguments are built before taking the lock, so the locked section covers only the
        /// enqueue.
        /// </summary>
        public void Enqueue(MessageBase message, object messageName = null, object handlerName = null)
        {
            var args = new DispatchArguments()
            {
                Message = message,
                MessageName = messageName,
                HandlerName = handlerName,
            };

            lock(lockObject)
            {
                queue.Enqueue(args);
            }
        }

        /// <summary>
        /// Returns null on an empty queue instead of throwing, and leaves dispatching to the
        /// caller.
        /// </summary>
        public DispatchArguments Dequeue()
        {
            DispatchArguments args = null;

            lock(lockObject)
            {
                args = queue.Count > 0 ? queue.Dequeue() : null;
            }

            return args;
        }

        /// <summary>
        /// The lock is held only while dequeuing, so other threads can enqueue while handlers run.
        /// Returns the dispatched arguments, or null if the queue was empty.
        /// </summary>
        public DispatchArguments Dispatch()
        {
            DispatchArguments args = null;

            lock(lockObject)
            {
                args = queue.Count > 0 ? queue.Dequeue() : null;
            }

            if(args != null)
            {
                GameSystem.Dispatch(args.Message, args.MessageName, args.HandlerName);
            }

            return args;
        }

        /// <summary>
        /// Dequeues one item per lock, so messages enqueued during dispatch, by handlers or by
        /// other threads, are dispatched in this same call. It returns only once a dequeue finds
        /// the queue empty.
        /// </summary>
        public void DispatchAll()
        {
            DispatchArguments args;

            do
            {
                lock(lockObject)
                {
                    args = queue.Count > 0 ? queue.Dequeue() : null;
                }

                if(args != null)
                {
                    GameSystem.Dispatch(args.Message, args.MessageName, args.HandlerName);
                }
            }
            while(args != null);
        }
    }

}
