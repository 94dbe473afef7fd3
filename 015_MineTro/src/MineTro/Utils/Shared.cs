/*
 * Hands out one lazily created T per closed generic type, either shared by every thread through
 * Instance or one per thread through ThreadLocal. Each Shared<T> for a different T has its own
 * static slot and instance, so Shared<A> and Shared<B> never mix. The slot object also serves as
 * the lock for Instance. The two modes keep separate objects, so Instance and ThreadLocal called
 * on the same thread return different instances.
 */
namespace MineTro.Utils
{
 using System;
 using System.Linq;
 using System.Threading;
 
 /// <summary>
 /// Repository of shared objects, unique promice of the application, most useful to loggers, but works
 /// great to other kind of object that you do not want to pass throug all the application only to have a 
 /// reference of it in some point of the code. This is also usefull for thead-Safe or Thread-Local, where many objects can
 /// be referencing a single element (synchronized) or a different from all the other threads.
 /// It is only usefull if you are passing a single element to the object, there is no easy accomplish this
 /// when using a GenericType since it lacks a new(T) member.
 /// <remarks>
 /// Use this class when you have to be replicateable, when you need to avoid creating the same object again and again
 /// or passing it by argument
 /// </remarks>
 /// </summary>
 /// <typeparam name="T"></typeparam>
 public static class Shared<T> where T : class, new()
 {
  /// <summary>
  /// The slot is allocated once for each T, when the static fields of that Shared&lt;T&gt; are
  /// first set up.
  /// </summary>
  private static LocalDataStoreSlot shareData = System.Threading.Thread.AllocateDataSlot();
  private static T instance = null;

  /// <summary>
  /// Returns a instance of T;
  /// It's threadsafe declared, but not tested. Diefensive sincronized
  /// Test if using, since the instance it may be that a single instance must be passed before 
  /// you can get to another instance of the thread safe code.
  /// </summary>
  public static T Instance
  {
   get
   {
    // before even,lock or interlock, check if already have an instance
    if (instance == null) 
    {
     // Only the first creation takes the lock, and after that the outer check returns the instance
     // without locking.
     lock(shareData){
      //checks again, cause the program could be waiting to the lock release
      // and create the second instance due to the fact that was waiting
      // by locking, this doesn't mean it is safe a second time
      if(instance == null)
       instance = new T(); 
     }
    }
    return instance;
   }
  }

  /// <summary>
  /// Thread mode, each thread has a different stack with different instance. 
  /// </summary>
  public static T ThreadLocal
  {
   get
   {
    // GetData yields null the first time a thread asks, so the cast gives null, and a new T is
    // made and stored for that thread only.
    T targetInstance = (T) Thread.GetData(shareData);
    //если инстанция для даного потока не создана то создаем ...
    //a single program, can have many threads, to each one they have a different unique instance
    if (targetInstance == null)
    {
     targetInstance = new T();
     Thread.SetData(shareData, targetInstance);//кладем в хранилище потока ...
    }
    return targetInstance;
   }
  }
 }
}
