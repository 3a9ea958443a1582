/// <summary>
/// The tutorial a player bucket gets; None loads the tutorial curve already skipped.
/// </summary>
public enum TutorialBucket
{
	None,
	Standard,
}
