using System;
using System.Windows;
using System.Windows.Controls;

internal sealed partial class MainWindow : Window
{
    private string ReadPluginVersion(string installJsonPath) { throw new NotImplementedException("issue 5"); }
    private void InstallPluginForGame(GameInstallEntry entry) { throw new NotImplementedException("issue 5"); }
    private void ShowPluginVersionsDialog(GameInstallEntry entry, bool installed, string version, string dllPath) { throw new NotImplementedException("issue 5"); }

    private void AddSoundBanks() { throw new NotImplementedException("issue 6"); }
    private void ShowBankEventsDialog(SoundBankInfo bank) { throw new NotImplementedException("issue 6"); }
    private void OpenBankInFolder(SoundBankInfo bank) { throw new NotImplementedException("issue 6"); }
    private void DeleteSoundBank(SoundBankInfo bank) { throw new NotImplementedException("issue 6"); }
    private void ShowBankTruckMenu(Button anchor, SoundBankInfo bank) { throw new NotImplementedException("issue 6"); }

    private TruckSoundProfile GetOrCreateTruck(string id, string name) { throw new NotImplementedException("issue 7"); }
    private static string MakeTruckFriendlyName(string vehicleId) { throw new NotImplementedException("issue 7"); }
    private void RenderTruckProfiles() { throw new NotImplementedException("issue 7"); }
    private void AddTruckProfile() { throw new NotImplementedException("issue 7"); }
}
