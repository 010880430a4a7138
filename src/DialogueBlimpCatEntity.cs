/// <summary>
/// The dialogue panel of the blimp cat tutorial: an okay dialogue that <see cref="BlimpCatTutorial"/> looks up.
/// </summary>
public class DialogueBlimpCatEntity : DialogueOkayEntity
{
}
