/*
 * Two module kinds, internal because the enum declares no access modifier.
 */
using RevitPlugin.Model;

namespace RevitPlugin.Model
{
    enum EnumModuleType
    {
        Unit, Component
    }
}
