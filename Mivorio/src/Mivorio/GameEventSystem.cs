/*
 * Publish/subscribe registry keyed by event Type. Each type keeps one multicast delegate that
 * handlers are added to and removed from. TriggerEvent looks up the event's exact runtime type, so
 * handlers registered for a base type or interface are not called for derived events.
 */
using System;
using System.Collections.Generic;

namespace Mivorio
{
	public class GameEventSystem
	{
		/// <summary>
		/// A class wrapper, so += and -= on the delegate act on the instance stored in the
		/// dictionary rather than on a copy.
		/// </summary>
		private class GameEventListener
		{
			public GameEventHandler GameEvent;
		}

		private Dictionary<Type, GameEventListener> _gameEventListenerTable = new Dictionary<Type, GameEventListener>();

		public GameEventSystem()
		{
		}

		/// <summary>
		/// Type.GetType returns null for a name it cannot resolve, which then leads to
		/// ArgumentNullException.
		/// </summary>
		public void RegisterHandler(string eventTypeName, GameEventHandler handler)
		{
			RegisterHandler(Type.GetType(eventTypeName), handler);
		}

		/// <summary>
		/// 같은 이벤트에 여러번 등록한 경우 중복 처리를 하지 않음
		/// </summary>
		public void RegisterHandler(Type eventType, GameEventHandler handler)
		{
			// The type must implement IGameEvent. Registering the same handler twice makes it run
			// twice per trigger.
			if (handler == null || eventType == null)
				throw new ArgumentNullException();
			if (typeof(IGameEvent).IsAssignableFrom(eventType) == false)
				throw new ArgumentException();

			GameEventListener listener;
			if (_gameEventListenerTable.TryGetValue(eventType, out listener))
			{
				listener.GameEvent += handler;
			}
			else
			{
				listener = new GameEventListener();
				listener.GameEvent += handler;
				_gameEventListenerTable.Add(eventType, listener);
			}
		}

		/// <summary>
		/// Removes one registration of handler. The table entry stays even when its delegate
		/// becomes null, and TriggerEvent checks for that.
		/// </summary>
		public void UnregisterHandler(Type eventType, GameEventHandler handler)
		{
			if (handler == null || eventType == null)
				throw new ArgumentNullException();
			if (typeof(IGameEvent).IsAssignableFrom(eventType) == false)
				throw new ArgumentException();

			GameEventListener listener;
			if (_gameEventListenerTable.TryGetValue(eventType, out listener))
			{
				listener.GameEvent -= handler;
			}
		}

		/// <summary>
		/// A type with no registered handlers does nothing; a null gameEvent throws when GetType is
		/// called.
		/// </summary>
		public void TriggerEvent(IGameEvent gameEvent)
		{
			GameEventListener listener;
			if (_gameEventListenerTable.TryGetValue(gameEvent.GetType(), out listener))
			{
				if (listener.GameEvent != null)
					listener.GameEvent(gameEvent);
			}
		}
	}
}
