/*
 * Flow subject that drives the club swing on each update, with enable and yaw toggles and an
 * orientation reset whose progress can be queried.
 */
using Talletra.Flows;
using UnityEngine;

public interface IClubSwingManager : IFlowSubject {
	bool Enabled { get; set; }
    bool YawEnabled { get; set; }
    void Update();
    void ResetClubSwing(Vector3 clubSwingResetOrientation, bool makeSureClubBaseIsNotTouchingBallAfterReset);
	bool IsSwingResetInProgress { get; }
}
