namespace Selnerix.TouchControls
{
    /// <summary>
    /// Members take implicit values from 0 in declaration order, so inserting one shifts every
    /// later value in each enum here.
    /// </summary>
    public enum FlyoutAlignmentType
    {
        Left,
        Right,
        Top,
        Bottom,
    }

    public enum FlyoutMessageAlignmentType
    {
        Top,
        Bottom,
    }

    /// <summary>
    /// Names a single button, while MessageDialogDefaultButtons below names a set of buttons shown
    /// together.
    /// </summary>
    public enum MessageDialogDefaultButton
    {
        Custom,
        Ok,
        Close,
        Cancel,
        Yes,
        No,

        // Other spellings of the same buttons: OK is Ok; Button1 and Button3 number the buttons of this list
        // (Custom is 0), i.e. Ok and Cancel.
        OK = Ok,
        Button1 = Ok,
        Button3 = Cancel,
    }

    public enum MessageDialogDefaultButtons
    {
        Custom,
        Ok,
        Close,
        OkCancel,
        YesNo,
        YesNoCancel,

        // Other spellings of the same sets. Cancel is the one dismissing button like Close, so Cancel | Ok gives
        // OkCancel.
        OK = Ok,
        OKOnly = Ok,
        OKCancel = OkCancel,
        Cancel = Close,
    }

    public enum MessageType
    {
        None,
        Information,
        Warning,
        Error,
        Custom,
    }

    public enum NavigationButtonDirection
    {
        Up, 
        Down, 
        Left, 
        Right
    }

    public enum PopupHostAlignment
    {
        Left,
        Right,
        Top,
        Bottom
    }

    public enum AnimationDirection
    {
        Default,
        LeftToRight,
        RightToLeft,
        TopDown,
        BottomUp
    }

    /// <summary>
    /// None is 0, so an unset AnimationType field holds None.
    /// </summary>
    public enum AnimationType
    {
        None,
        EntryAnimation,
        GrowingAnimation,
        ExpansionRenderAnimation,
        ContractionRenderAnimation,
        ExpansionLayoutAnimation,
        ContractionLayoutAnimation,
        SlideInRenderAnimation,
        SlideOutRenderAnimation,
        SlideInLayoutAnimation,
        SlideOutLayoutAnimation,
        FadeOutAnimation,
        FadeInAnimation
    }
}
