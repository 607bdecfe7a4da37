/*
 * Keeps a process-wide registry that maps an event name to the handlers registered for it, each
 * tagged with an optional owner object. Listen appends a handler under a name, Dispatch invokes
 * every handler under that name in registration order, and StopListen drops the handlers whose
 * owner matches. The registry is one static dictionary shared by all callers, so the constructor
 * adds no state and the static methods work without an instance.
 */
using System;
using System.Collections.Generic;

namespace QuaviVex.EventManagerLib
{
    /// <summary>
    /// Predefined keys for Dispatch, Listen and StopListen; any other string works as an event name
    /// too.
    /// </summary>
    public static class EVENT_NAME
    {
        public const string APP_START = "APP_START";
        public const string APP_SLEEP = "APP_SLEEP";
        public const string APP_RESUME = "APP_RESUME";
    }
    public class EventManager
    {
        /// <summary>
        /// A list is created on the first Listen for a name and stays in the dictionary even after
        /// StopListen empties it.
        /// </summary>
        static Dictionary<string, List<EventInformation>> eventManagerDic= new Dictionary<string, List<EventInformation>>();

        public EventManager()
        {
        }
        public static void Dispatch(string eventName,object sender, EventArgs eventArgs = null)
        {
            List<EventInformation> myEvents;
            // An unknown name does nothing here, and no list is created for it.
            var hasEvents=eventManagerDic.TryGetValue(eventName, out myEvents);
            if (hasEvents)
            {
                foreach(var e in myEvents.ToArray())
                {
                    // The loop runs over a copy, so a handler may call Listen or StopListen for
                    // this same event; the change applies from the next dispatch.
                    e.execute(sender,eventArgs);

                }
            }
            
        }

        public static void Listen(string eventName , EventHandler eventHandler,object owner = null)
        {
            var myevent =new EventInformation(eventName, eventHandler, owner);
            List<EventInformation> myEvents;
            var hasEvents= eventManagerDic.TryGetValue(eventName, out myEvents);
            if (hasEvents)
            {
                // Duplicates are not checked: registering the same handler twice makes it run
                // twice per dispatch.
                myEvents.Add(myevent);
            }
            else
            {
                var myEventList=new List<EventInformation>();
                myEventList.Add(myevent);
                eventManagerDic.Add(eventName, myEventList);
            }
           
        }
        public static void StopListen(string eventName, object owner = null)
        {
            List<EventInformation> myEvents;
            var hasEvents = eventManagerDic.TryGetValue(eventName, out myEvents);
            if (hasEvents)
            {
                List<EventInformation> deleteEvent = new List<EventInformation>();
                // 1 寻找拥有指定eventname 并且 该事件拥有相同的 owner
                foreach (var e in myEvents)
                {
                    // Passing null removes only handlers that were registered without an owner,
                    // not every handler of the event.
                    if (e.ObjOwnerCompare(owner))
                    {
                        deleteEvent.Add(e);
                    }
                }
                // 2 不应该在foreach 循环中 Remove ，因为会造成异常；
                foreach (var d in deleteEvent)
                {
                    myEvents.Remove(d);
                }
            }

        }

       
        
    }

    public class EventInformation
    {
        public string name;
        EventHandler handler;
        object sender;
        EventArgs eventArgs;
        // 事件的拥有者。 事件所在的类 如果 不声明 事件所在的类 ，就不能区分相同 name 的事件 到底属于哪个类
        object owner;
        public EventInformation(string eventName, EventHandler eventHandler ,object _owner)
        {
            this.name = eventName;
            this.handler = eventHandler;
            this.owner = _owner;
        }
        public void execute( object sender,EventArgs eventArgs=null) {

            // An exception thrown by the handler leaves Dispatch and skips the handlers registered
            // after this one.
            this.handler.Invoke(sender, eventArgs);

        }
        public bool ObjOwnerCompare(object input)
        {
            bool res = false;
            // With object operands == is reference equality, so two distinct but equal strings or
            // boxed numbers do not match.
            if (input == this.owner)
            {
                res = true;
            }
            return res;

        }
    }
}
