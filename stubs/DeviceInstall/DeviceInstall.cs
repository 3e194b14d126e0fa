// Stands in for DeviceInstall.exe of the PVR driver package, which installs (no argument) or removes ("-r") the
// tuner drivers. The stand-in tuner (stubs/TaldeVel) needs no driver: it reports success at once.
static class DeviceInstall
{
    static int Main(string[] args) { return 0; }
}
