using b;
using System;
using System.Runtime.InteropServices;

// The C++ runtime start-up half of Module1: the names its module initialisation, exit lists, lock
// handle and load exceptions use. The module has no native start-up of its own to run (its static
// initialisers run from Module1's static constructor), so these only keep that half whole.

namespace b
{
  internal class Progress
  {
    internal enum State
    {
      NotStarted,
    }
  }

  internal enum __enative_startup_state
  {
    __uninitialized,
  }

  internal class ThisModule
  {
  }

  /// <summary>
  /// Runs the handlers it is given when the domain unloads or the process exits.
  /// </summary>
  internal class ModuleUninitializer
  {
    internal static ModuleUninitializer _ModuleUninitializer = new ModuleUninitializer();

    internal void AddHandler(EventHandler handler)
    {
      AppDomain.CurrentDomain.DomainUnload += handler;
      AppDomain.CurrentDomain.ProcessExit += handler;
    }
  }

  internal class ModuleLoadException : Exception
  {
    internal ModuleLoadException(string message)
      : base(message)
    {
    }

    internal ModuleLoadException(string message, Exception innerException)
      : base(message, innerException)
    {
    }
  }

  internal class ModuleLoadExceptionHandlerException : ModuleLoadException
  {
    internal Exception NestedException { get; }

    internal ModuleLoadExceptionHandlerException(string message, Exception innerException, Exception nestedException)
      : base(message, innerException)
    {
      this.NestedException = nestedException;
    }
  }
}

internal partial class Module1
{
  // Per-process start-up done, start-up complete, native start-up done.
  internal static bool lw;
  internal static bool lx;
  internal static bool ly;
  // Domains that have loaded the module.
  internal static int lz;
  // The C runtime was started by this module.
  internal static bool mc;
  // Process exit list: its capacity, and its begin and end (encoded).
  internal static uint mg;
  internal static unsafe delegate*<void>* mh;
  internal static unsafe delegate*<void>* mi;
  // uint.MaxValue: no DllMain reason recorded.
  internal static uint __native_dllmain_reason = uint.MaxValue;
  internal static __enative_startup_state __native_startup_state;

  // No per-process and no native initialisation to run.
  internal static bool rv() => false;

  internal static bool rw() => false;

  internal static void rz()
  {
  }

  internal static unsafe void sp(LanguageSupport* support)
  {
    Module1.lx = true;
  }

  internal static void ss()
  {
  }

  internal static unsafe void tf(object value)
  {
    Module1.lockHandle = GCHandle.ToIntPtr(GCHandle.Alloc(value)).ToPointer();
  }

  internal static object tg()
  {
    ValueType handle = Module1.GetLockHandle();
    return handle == null ? null : ((GCHandle) handle).Target;
  }

  internal static unsafe void ti()
  {
    ValueType handle = Module1.GetLockHandle();
    if (handle != null)
      ((GCHandle) handle).Free();
    Module1.lockHandle = null;
  }

  // Nothing is ever added to the exit lists, so there is nothing to call.
  internal static void _app_exit_callback()
  {
  }

  internal static void _exit_callback()
  {
  }
}
