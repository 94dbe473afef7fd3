namespace MineTro.Data {
/// <summary>
/// Provides methods for generating a map for the purposes of Common Look definitions.
/// </summary>
public static class PreviewMapHelper
{
/// <summary>
/// Creates a map to be used as an example of a common look definition.
/// </summary>
/// <returns>A map to be used as an example of a common look definition.</returns>
public static Map CreatePreviewMap()
{
return CreatePreviewMap(1);
}

/// <summary>
/// Creates a map to be used as an example of a common look definition.
/// </summary>
/// <returns>A map to be used as an example of a common look definition.</returns>
public static Map CreatePreviewMap(int levels)
{return CreatePreviewMap(levels, 3, 8);}

public static Map CreatePreviewMap(int levels, int subTopics, int textLength = 8)
{
var d = new Document();
var m = new Map();
d.Maps.Add(m);

var text = "New Topic".PadLeft(textLength);
var l = m.RootTopic.Topic;

l.PlainText = text;
var currentNode = m.RootTopic;

for (int i = 0; i < levels; i++)
{
	TopicNode oldNode = null;

	for (int j = 0; j < subTopics; j++)
	{
	//add a new child node
	TopicNode topicNode = new TopicNode(text);
	currentNode.AddTopicNode(topicNode);

	//store the second child of this level, or the first if there is only one
	if (j == 1 || oldNode == null)
		{oldNode = topicNode;}
					
	}
	//move onto the next layer
	currentNode = oldNode;
}

//add the preview theme.
m.Theme = Theme.PreviewTheme;

return m;
}
}
}
