/* Stand-in for the headset SDK's OculusMediaSurface plug-in: the five functions that
   VideoPlayerController imports. There is no GPU here, so the surface and the texture are plain
   handles and the texture parameters are only kept. */
#include <stdint.h>

static int event_base;
static int tex_width, tex_height;
static int surface_handle = 1, texture_handle = 2;

void OVR_Media_Surface_Init(void) { tex_width = 0; tex_height = 0; }
void OVR_Media_Surface_SetEventBase(int base) { event_base = base; }
void *OVR_Media_Surface_GetObject(void) { return &surface_handle; }
void *OVR_Media_Surface_GetNativeTexture(void) { return &texture_handle; }
void OVR_Media_Surface_SetTextureParms(int width, int height) { tex_width = width; tex_height = height; }
