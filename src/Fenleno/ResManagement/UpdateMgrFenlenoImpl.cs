/*
 * A concrete UpdateMgr that registers itself as the singleton instance and leaves every update
 * operation unimplemented, so each override throws NotImplementedException when called and only
 * the base-class version tracking and reset logic can be used.
 */
using System;

namespace Fenleno.ResManagement
{
    public class UpdateMgrFenlenoImpl : UpdateMgr
    {
        public static void InitSingletonInstance()
        {
            // The abstract UpdateMgr cannot be created itself, so this concrete type is passed to
            // the singleton's InitInstance.
            UpdateMgr.InitInstance<UpdateMgrFenlenoImpl>();
        }

        public override void CheckAppUpdate(bool isGray, CheckUpdateCallback callback)
        {
            throw new NotImplementedException();
        }

        public override void CheckResUpdate(bool isGray, CheckUpdateCallback callback)
        {
            throw new NotImplementedException();
        }

        public override void ContinueUpdate()
        {
            throw new NotImplementedException();
        }

        public override void SetGrayUpdateInfo(string userId, string worldId)
        {
            throw new NotImplementedException();
        }

        public override void StartAppUpdate(UpdateProgressCallback callback, InstallAppCallback installCallback)
        {
            throw new NotImplementedException();
        }

        public override void StartResUpdate(UpdateProgressCallback callback)
        {
            throw new NotImplementedException();
        }

        public override void StopUpdate(Action callback)
        {
            throw new NotImplementedException();
        }

        public override void SwitchPreviewEnvironment(int environment)
        {
            throw new NotImplementedException();
        }
    }
}
