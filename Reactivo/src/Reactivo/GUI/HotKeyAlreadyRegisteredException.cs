/*
 * Exception that carries the HotKey involved in a failed registration, with the usual message,
 * inner-exception and serialization constructors; the hot key is exposed read-only through HotKey.
 */
using System;
using System.Runtime.Serialization;

namespace Reactivo.GUI {
  [Serializable()]
  public class HotKeyAlreadyRegisteredException : Exception {
    #region Constructors
    public HotKeyAlreadyRegisteredException(String message, HotKey hotKey) : base(message) {
      HotKey = hotKey;
    }

    public HotKeyAlreadyRegisteredException(String message, HotKey hotKey, Exception inner) : base(message, inner) {
      HotKey = hotKey;
    }

    /// <summary>
    /// Serialization constructor required for [Serializable] exception types; it restores only the
    /// base Exception state.
    /// </summary>
    protected HotKeyAlreadyRegisteredException(SerializationInfo info, StreamingContext context) : base(info, context) { }
    #endregion
    #region Properties
    public HotKey HotKey { get; private set; }
    #endregion
  }
}
