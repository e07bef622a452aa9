using System.Collections.Generic;
using Xunit;

// F6: pop-ups run one after another by priority; an open pop-up holds the queue until it is closed.
public class ActionQueueTests
{
  [Fact]
  public void PopUpsRunByPriorityAndWaitForTheOpenOne()
  {
    // ActionQueue is static, so it is cleared before the order is checked.
    ActionQueue.Clear();
    var shown = new List<string>();
    ActionQueue.Block();
    ActionQueue.QueueAction(() => { shown.Add("hint"); return true; }, ActionQueue.Priority.Hints);
    ActionQueue.QueueAction(() => { shown.Add("quest"); return false; }, ActionQueue.Priority.Quests);
    ActionQueue.QueueAction(() => { shown.Add("achievement"); return true; }, ActionQueue.Priority.Achievements);
    Assert.Empty(shown);

    ActionQueue.Unblock();
    // Achievements outrank quests, and the quest returned false, so the hint stays queued until
    // CallNextAction.
    Assert.Equal(new[] { "achievement", "quest" }, shown);
    Assert.True(ActionQueue.HasPendingAction);

    ActionQueue.CallNextAction();
    Assert.Equal(new[] { "achievement", "quest", "hint" }, shown);
    Assert.False(ActionQueue.HasPendingAction);
  }
}
