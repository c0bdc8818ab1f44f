/*
 * Showroom sub-panel mediator: Init hooks its empty panel handlers into the pedal master, and
 * opening the sub-panel moves the 3D pedal model back to its base transform.
 */
using System;

[Serializable]
public class MediatorShowroom : Mediators.SubPanelMediatorBase
{
	public void Init()
	{
		MediatorPedalsMaster.AddPanelEnableAction(OnPanelEnable);
		MediatorPedalsMaster.AddPanelDisableAction(OnPanelDisable);
	}

	public void OnPanelEnable() { }

	public void OnPanelDisable() { }

	public override void OnSubPanelEnable() { MediatorPedalsMaster.Move3DModelToBaseTransform(); }

	public override void OnSubPanelDisable() { }
}
