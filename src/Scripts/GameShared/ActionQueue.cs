using System;
using System.Collections.Generic;

public class ActionQueue {

  public enum Priority {
    DeepLinking = int.MinValue,
    Hints = -1,
    None,
    Quests,
    Achievements
  }

  public class QueueActionObject {
    public Func<bool> Action;
    public Priority Priority;
  }

  #region Variables

  private static bool g_pendingAction = false;
  private static bool g_blocked = false;
  private static List<QueueActionObject> g_actionQueue = new List<QueueActionObject>();

  #endregion

  #region Statics

  /// <summary>
  /// Blocks action queue from calling any more actions.
  /// </summary>
  public static void Block() {
    g_blocked = true;
  }

  /// <summary>
  /// Unblocks action queue, making it able to call actions.
  /// </summary>
  public static void Unblock() {
    g_blocked = false;
    CallNextAction();
  }

  /// <summary>
  /// Adds an action with a given priority to the queue to be called.
  /// </summary>
  public static void QueueAction(Func<bool> action, Priority priority = Priority.None) {
    QueueActionObject newAction = new QueueActionObject();
    newAction.Action = action;
    newAction.Priority = priority;

    int i = 0;
    while (i < g_actionQueue.Count) {
      if (priority > g_actionQueue[i].Priority) {
        break;
      }
      i++;
    }

    g_actionQueue.Insert(i, newAction);

    if (!g_pendingAction) {
      CallNextAction();
    }
  }

  /// <summary>
  /// Calls the next action in the queue only if it is unblocked.
  /// Will chain call this function if an action returns true.
  /// Action queue will be idle if all actions return false.
  /// </summary>
  public static void CallNextAction() {
    if (g_blocked) {
      return;
    }

    if (g_actionQueue.Count > 0) {
      g_pendingAction = true;

      QueueActionObject nextAction = g_actionQueue[0];
      g_actionQueue.Remove(nextAction);

      bool continueChain = nextAction.Action();
      if (continueChain) {
        CallNextAction();
      }
    } else {
      g_pendingAction = false;
    }
  }

  /// <summary>
  /// Determines whether or not there is a pending action.
  /// </summary>
  /// <value>True if pending action.</value>
  public static bool HasPendingAction {
    get { return g_pendingAction; }
  }

  /// <summary>
  /// Length of the action queue.
  /// </summary>
  /// <value>The Length.</value>
  public static int Length {
    get { return g_actionQueue.Count; }
  }

  /// <summary>
  /// Clears the action queue.
  /// </summary>
  public static void Clear() {
    g_pendingAction = false;
    g_blocked = false;
    g_actionQueue.Clear();
  }

  #endregion

}
