using Melvezo;
using PathologicalGames;
using System;
using UnityEngine;


/// <summary>
/// The FSM only receives these inputs. Sleep-timeout requests are handled early so the Game state
/// can intercept them.
/// </summary>
[FSMInput(typeof(InitialExecution.Started))]
[FSMInput(typeof(InputModule.RequestSetSleepTimeout), HandlerPriority.Early)]
public class ModeController
    : FSMModule
{
    public enum State
    {
        Initializing,
        Title,
        Map,
        Game
    }

    public override Enum InitialState { get { return State.Initializing;
                                        } }

    /// <summary>
    /// Asking for the current state does nothing, so its Leaving and Entered handlers do not run
    /// again.
    /// </summary>
    public void Switch(State newState)
    {
        if ((State)CurrentState != newState)
        {
            SwitchTo(newState);
        }
    }
	
	[FSMHandler(State.Initializing)]
	public void Initializing(InitialExecution.Started arg)
	{
        // The screen is kept awake through start-up and the title screen.
        Screen.sleepTimeout = SleepTimeout.NeverSleep;
        SwitchTo(State.Title);
	}
    
    [FSMHandler(State.Title)]
    public void Title(FSM.Entered _)
    {
        UIELayerManager.SetAllVisible(false);
        UIELayerManager.SetVisible("DebugUI", true);
        UIELayerManager.SetVisible("GameStartUI", true);
        UIELayerManager.SetVisible("SystemMessage", true);
        UIELayerManager.SetVisible("Transition", true);

        // While the title is shown, pooled objects marked for manual destruction are cleaned up on
        // a 120-second interval.
        PoolManager.Pools["All"].ManualDestroyedInterval = 120f;
    }
    
    [FSMHandler(State.Title)]
    public void Title(FSM.Leaving _)
    {
        UIELayerManager.SetVisible("GameStartUI", false);

        InputModule.RequestSetSleepTimeout arg = new InputModule.RequestSetSleepTimeout();
        arg.sleepTimeout = SleepTimeout.SystemSetting;
        // Normal screen sleep is restored through a reserved dispatch of 30 rather than at once.
        // If that dispatch arrives during Game, the Game handler below receives it.
        GameSystem.ReserveDispatch(30, arg);
    }
    
    [FSMHandler(State.Map)]
    public void Map(FSM.Entered _)
    {
        UIELayerManager.SetVisible("Map", true);
    }
    
    [FSMHandler(State.Map)]
    public void  Map(FSM.Leaving _)
    {
        UIELayerManager.SetVisible("Map", false);
    }
    
    [FSMHandler(State.Game)]
    public void  Game(FSM.Entered _)
    {
        Screen.sleepTimeout = SleepTimeout.NeverSleep;
        UIELayerManager.SetVisible("UI", true);
    }
    
    [FSMHandler(State.Game)]
    public void  Game(FSM.Leaving _)
    {
        UIELayerManager.SetVisible("UI", false);
        // Leaving play restores the system sleep setting that Game Entered overrode.
        Screen.sleepTimeout = SleepTimeout.SystemSetting;
    }

    /// <summary>
    /// Returning true appears to consume the request, so the never-sleep setting stays in force
    /// during play.
    /// </summary>
    [FSMHandler(State.Game)]
    public bool Game(InputModule.RequestSetSleepTimeout _)
    {
        return true;
    }
}
