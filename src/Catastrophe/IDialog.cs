namespace Catastrophe
{
	// Contract for anything that is meant to be used as a dialog or popup
    public interface IDialog
    {
        // Perform play-animation and close the dialog
        void AnimateAndClose();

        // Close the dialog without the animation
        void RecoverClose();

        // Set the return value of the dialog
        void SetReturnValue( object returnValue );
    }

    //end of namespace
}
