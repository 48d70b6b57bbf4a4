/*
 * Stand-in for the three user32.dll calls that Launcher's message loop makes (PeekMessage,
 * TranslateMessage, DispatchMessage), which Mono lacks. Built as libuser32.so beside App.exe,
 * where Mono looks for "user32.dll". It hands each call on to Mono's own Windows Forms queue
 * (the internal System.Windows.Forms.XplatUI) through Mono's embedding API; the mono_* symbols
 * resolve from the running mono.
 */
#include <mono/metadata/appdomain.h>
#include <mono/metadata/class.h>
#include <mono/metadata/image.h>
#include <mono/metadata/object.h>
#include <mono/metadata/threads.h>

/* Launcher.NativeMessage: hwnd, message, wParam, lParam, time, x, y. */
typedef struct {
    void *hwnd;
    int message;
    void *wparam;
    void *lparam;
    int time;
    int x;
    int y;
} NativeMessage;

static MonoMethod *peek_method;
static MonoMethod *translate_method;
static MonoMethod *dispatch_method;
static MonoClassField *message_field;
static MonoObject *queue;
static MonoObject *boxed_msg;

/* Finds XplatUI's methods, starts the thread's queue once and pins one boxed MSG. */
static int ensure_queue(void)
{
    if (boxed_msg != NULL)
        return 1;
    MonoImage *image = mono_image_loaded("System.Windows.Forms");
    if (image == NULL)
        return 0;
    MonoClass *xplat = mono_class_from_name(image, "System.Windows.Forms", "XplatUI");
    MonoClass *msg_class = mono_class_from_name(image, "System.Windows.Forms", "MSG");
    if (xplat == NULL || msg_class == NULL)
        return 0;
    MonoMethod *start_loop = mono_class_get_method_from_name(xplat, "StartLoop", 1);
    peek_method = mono_class_get_method_from_name(xplat, "PeekMessage", 6);
    translate_method = mono_class_get_method_from_name(xplat, "TranslateMessage", 1);
    dispatch_method = mono_class_get_method_from_name(xplat, "DispatchMessage", 1);
    message_field = mono_class_get_field_from_name(msg_class, "message");
    if (start_loop == NULL || peek_method == NULL || translate_method == NULL || dispatch_method == NULL || message_field == NULL)
        return 0;

    void *start_args[1] = { mono_thread_current() };
    MonoObject *exception = NULL;
    queue = mono_runtime_invoke(start_loop, NULL, start_args, &exception);
    if (exception != NULL || queue == NULL)
        return 0;
    mono_gchandle_new(queue, 1);

    MonoObject *msg = mono_object_new(mono_domain_get(), msg_class);
    mono_gchandle_new(msg, 1);
    boxed_msg = msg;
    return 1;
}

int PeekMessage(NativeMessage *msg, int hwnd, int filter_min, int filter_max, int flags)
{
    if (!ensure_queue())
        return 0;
    void *null_handle = NULL;
    unsigned int peek_flags = (unsigned int)flags;
    void *args[6] = { queue, mono_object_unbox(boxed_msg), &null_handle, &filter_min, &filter_max, &peek_flags };
    MonoObject *exception = NULL;
    MonoObject *result = mono_runtime_invoke(peek_method, NULL, args, &exception);
    if (exception != NULL || result == NULL || !*(char *)mono_object_unbox(result))
        return 0;
    int message = 0;
    mono_field_get_value(boxed_msg, message_field, &message);
    msg->message = message;
    return 1;
}

int TranslateMessage(NativeMessage *msg)
{
    if (!ensure_queue())
        return 0;
    void *args[1] = { mono_object_unbox(boxed_msg) };
    MonoObject *exception = NULL;
    MonoObject *result = mono_runtime_invoke(translate_method, NULL, args, &exception);
    return exception == NULL && result != NULL && *(char *)mono_object_unbox(result);
}

int DispatchMessage(NativeMessage *msg)
{
    if (!ensure_queue())
        return 0;
    void *args[1] = { mono_object_unbox(boxed_msg) };
    MonoObject *exception = NULL;
    mono_runtime_invoke(dispatch_method, NULL, args, &exception);
    return 0;
}
