/* Stand-in for the pendant's coredll.dll: SendMessage hands each message to the receiver that the
   managed PendantHost class registered, and returns 0 when none is registered. */
#include <stdint.h>

typedef intptr_t (*receiver_t)(void *hwnd, uint32_t msg, void *wParam, void *lParam);

static receiver_t receiver;

void SetReceiver(receiver_t r)
{
	receiver = r;
}

int SendMessage(void *hwnd, uint32_t msg, void *wParam, void *lParam)
{
	return receiver ? (int)receiver(hwnd, msg, wParam, lParam) : 0;
}
