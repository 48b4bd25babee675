/*
 * Item operations a test module exposes, each addressing an element by integration id plus
 * IntegrationType; GetItemStateBy searches with FindBy.All unless told otherwise.
 */
using System;
using Tobii.EyeTracking.Integration.Framework.IntegrationId;

namespace Tobii.EyeTracking.Integration.Framework
{
    public interface ITestModule : IDisposable
    {
        void ClickItem(string integrationId, IntegrationType type);
        string GetTestModuleState(string integrationId, IntegrationType type);
        string GetItemStateBy(string integrationId, IntegrationType type, FindBy findBy = FindBy.All);
        void MatchTextInItem(string integrationId, IntegrationType type);
        void MouseEnterItem(string integrationId, IntegrationType type);
        void SetItemValue(string integrationId, IntegrationType type, string value);

        string TestModuleId { get; }
    }
}
