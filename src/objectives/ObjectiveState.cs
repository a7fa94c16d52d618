/*
 * Wraps the stored state of one objective and looks up its config by ObjectiveId on first use.
 * Incremental objectives keep their progress in the data, while others read it live from the
 * config. Listeners learn of progress and reward changes through two events.
 */
using System;
using aldetor.config;
using aldetor.objectives;

namespace aldetor.objectives
{
public class ObjectiveState
{
	private ObjectiveStateData_v02 data;
	public ObjectiveState(ObjectiveStateData_v02 _data)
	{
		this.data = _data;
	}

	public event Action ValuesUpdated;
	public event Action RewardTaken;

	public ObjectiveStateData_v02 Data
	{
		get
		{
			return this.data;
		}
	}

    private ObjectiveConfig config;

    public double CurrentValue
    {
        get
        {
            if (Config.IsIncremental)
                return data.CurrentValue;
            else
                return Config.GetCurrentValue();
        }
       
    }

	public double NeededValue
	{
        get
        {
            return data.NeededValue;
        }
       
    }
	/// <summary>
	/// Reading this lowers the stored InitialValue to CurrentValue when progress has dropped below
	/// it, so the getter writes to the data.
	/// </summary>
	public double InitialValue
	{
        get
        {
            if(CurrentValue < data.InitialValue)
            {
                data.InitialValue = CurrentValue;
            }
            return data.InitialValue;
        }
       
    }

    public ObjectiveConfig Config { get
        {
            if (config==null)
            {
                this.config = ObjectivesManager.Instance.GetConfigById(this.data.ObjectiveId);
            }
			
			return this.config;
		} }

	/// <summary>
	/// Non-incremental objectives ignore the value, but ValuesUpdated is still raised.
	/// </summary>
	public void Increment(double _val)
	{
        if (Config.IsIncremental)
            this.data.CurrentValue += _val;
		
		if(ValuesUpdated != null)
			ValuesUpdated.Invoke();
	}

    public void NotifyRewardTaken()
    {
        if (RewardTaken != null)
            RewardTaken.Invoke(); 
    }

    public ObjectiveConfig.ObjectiveType Type
    {
        get { return Config.Type ; }
    }

    /// <summary>
    /// Reached when CurrentValue equals or exceeds NeededValue.
    /// </summary>
    public bool IsCompleted
    {
        get
        {
            return CurrentValue >= NeededValue;
        }
    }
    public double Rewards
    {
        get
        {
            return Config.Diamonds;
        }
    }
}
}
