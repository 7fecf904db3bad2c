// Animation set handed to a HandState; the hand states do not read it.
public class AnimationDetails
{
}
