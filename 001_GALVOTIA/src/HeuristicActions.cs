using UnityEngine.InputSystem;

/// <summary>
/// The input wrapper generated from the HeuristicActions input actions asset: one map per set of
/// heuristic controls, each action reachable by name. The maps and actions are the ones the
/// heuristics read: "008 Dodgeball" (JumpX, Grab, Release) and "Simple" (Up, Down, Left, Right).
/// Nothing is read until Enable is called.
/// </summary>
public class HeuristicActions
{
    private readonly InputActionMap m__008Dodgeball;
    private readonly InputAction m__008Dodgeball_JumpX;
    private readonly InputAction m__008Dodgeball_Grab;
    private readonly InputAction m__008Dodgeball_Release;

    private readonly InputActionMap m_Simple;
    private readonly InputAction m_Simple_Up;
    private readonly InputAction m_Simple_Down;
    private readonly InputAction m_Simple_Left;
    private readonly InputAction m_Simple_Right;

    public HeuristicActions()
    {
        // 008 Dodgeball
        m__008Dodgeball = new InputActionMap("008 Dodgeball");
        m__008Dodgeball_JumpX = m__008Dodgeball.AddAction("JumpX");
        m__008Dodgeball_Grab = m__008Dodgeball.AddAction("Grab");
        m__008Dodgeball_Release = m__008Dodgeball.AddAction("Release");

        // Simple
        m_Simple = new InputActionMap("Simple");
        m_Simple_Up = m_Simple.AddAction("Up");
        m_Simple_Down = m_Simple.AddAction("Down");
        m_Simple_Left = m_Simple.AddAction("Left");
        m_Simple_Right = m_Simple.AddAction("Right");
    }

    /// <summary>
    /// Enables every map.
    /// </summary>
    public void Enable()
    {
        m__008Dodgeball.Enable();
        m_Simple.Enable();
    }

    /// <summary>
    /// Disables every map; a held action is canceled first.
    /// </summary>
    public void Disable()
    {
        m__008Dodgeball.Disable();
        m_Simple.Disable();
    }

    #region 008 Dodgeball

    public _008DodgeballActions _008Dodgeball => new _008DodgeballActions(this);

    public struct _008DodgeballActions
    {
        private readonly HeuristicActions m_Wrapper;

        public _008DodgeballActions(HeuristicActions wrapper) { m_Wrapper = wrapper; }

        public InputAction JumpX => m_Wrapper.m__008Dodgeball_JumpX;
        public InputAction Grab => m_Wrapper.m__008Dodgeball_Grab;
        public InputAction Release => m_Wrapper.m__008Dodgeball_Release;
    }

    #endregion

    #region Simple

    public SimpleActions Simple => new SimpleActions(this);

    public struct SimpleActions
    {
        private readonly HeuristicActions m_Wrapper;

        public SimpleActions(HeuristicActions wrapper) { m_Wrapper = wrapper; }

        public InputAction Up => m_Wrapper.m_Simple_Up;
        public InputAction Down => m_Wrapper.m_Simple_Down;
        public InputAction Left => m_Wrapper.m_Simple_Left;
        public InputAction Right => m_Wrapper.m_Simple_Right;
    }

    #endregion
}
