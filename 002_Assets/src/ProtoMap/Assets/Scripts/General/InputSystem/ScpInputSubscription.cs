/// <summary>
/// One subscription of a receiver to an input action at a press step, with its priority
/// (lower = served earlier) and its callback (true = the input is consumed).
/// </summary>
public class ScpInputSubscription
{
    public delegate bool OnInputDelegate();

    private IScpInputReceiver receiver;
    private EInputAction inputAction;
    private EInputPressStep pressStep;
    private int priority;
    private OnInputDelegate onInput;
    private bool receiveInputOverButton;
    private bool receiveInputOverScrollView;

    public ScpInputSubscription(IScpInputReceiver receiver,
        EInputAction inputAction,
        EInputPressStep pressStep,
        int priority,
        OnInputDelegate onInput,
        bool receiveInputOverButton,
        bool receiveInputOverScrollView)
    {
        this.receiver = receiver;
        this.inputAction = inputAction;
        this.pressStep = pressStep;
        this.priority = priority;
        this.onInput = onInput;
        this.receiveInputOverButton = receiveInputOverButton;
        this.receiveInputOverScrollView = receiveInputOverScrollView;
    }

    public IScpInputReceiver GetReceiver() { return receiver; }
    public EInputAction GetInputAction() { return inputAction; }
    public EInputPressStep GetPressStep() { return pressStep; }
    public int GetPriority() { return priority; }
    public OnInputDelegate GetOnInput() { return onInput; }
    public bool GetReceiveInputOverButton() { return receiveInputOverButton; }
    public bool GetReceiveInputOverScrollView() { return receiveInputOverScrollView; }

    /// <summary>
    /// Same receiver, action, step and priority. The callback is not compared:
    /// parents only hold simplified copies whose callback is null.
    /// </summary>
    public bool IsSame(ScpInputSubscription other)
    {
        if (other == null)
        {
            return false;
        }

        return receiver == other.receiver &&
               inputAction == other.inputAction &&
               pressStep == other.pressStep &&
               priority == other.priority;
    }
}
