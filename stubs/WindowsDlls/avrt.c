/* Stand-in for avrt.dll, the Windows Multimedia Class Scheduler: there is no such scheduler here.
   A thread registering for a task gets a handle and task index 0, as on a first registration. */
#include <stdint.h>

static int registrations;

int AvSetMmThreadCharacteristics(const char *taskName, uint32_t *taskIndex)
{
    if (taskName == 0 || taskIndex == 0)
        return 0;
    *taskIndex = 0;
    return __sync_add_and_fetch(&registrations, 1);
}
