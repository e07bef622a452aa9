// CoreData's quest definitions (CoreData.Quests); the client reads none of its fields itself.
public class QuestData
{
}
