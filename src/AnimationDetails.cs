// Animation set handed to a HandState; the hand states are empty in the first commit.
public class AnimationDetails
{
}
