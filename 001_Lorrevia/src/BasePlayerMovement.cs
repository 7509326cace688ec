/*
 * Base for movement classes that own one input group registered with InputManager;
 * CreateInputGroup replaces any earlier group, and Destroy unregisters it.
 */
using Lorrevia.Input;

public abstract class BasePlayerMovement
{
    protected InputGroup inputGroup;

    /// <summary>
    /// SetupInputGroup runs from this base constructor, before any derived constructor body, so it
    /// cannot rely on fields those bodies assign.
    /// </summary>
    public BasePlayerMovement()
    {
        CreateInputGroup();
    }

    public InputGroup InputGroup
    {
        get
        {
            return inputGroup;
        }
    }

    protected abstract void SetupInputGroup();

    public void CreateInputGroup()
    {
        if (inputGroup != null)
        {
            InputManager.Instance.RemoveGroup(inputGroup);
        }

        inputGroup = InputManager.Instance.CreateInputGroup();
        SetupInputGroup();
        InputManager.Instance.AddInputGroup(inputGroup);
    }

    public virtual void Destroy()
    {
        if (inputGroup != null)
        {
            InputManager.Instance.RemoveGroup(inputGroup);
        }
        inputGroup = null;
    }
}
