/* Stand-in for Windows' wlanapi.dll (the WLAN service and its radios can't be had on Linux).
 * It answers from WLANAPI_INTERFACES, read at each call: "description=on|off;..." gives one interface per
 * entry, with a GUID from its position and one PHY in that radio state. Descriptions are taken as ASCII.
 * The layouts are those of Windows' wlanapi.h. */
#include <stdint.h>
#include <stdlib.h>
#include <string.h>

#define ERROR_SUCCESS 0
#define ERROR_INVALID_PARAMETER 87
#define ERROR_NOT_SUPPORTED 50
#define ERROR_NOT_FOUND 1168
#define OPCODE_RADIO_STATE 4
#define RADIO_ON 1
#define RADIO_OFF 2
#define STATE_CONNECTED 1
#define STATE_DISCONNECTED 4

typedef struct { uint32_t data1; uint16_t data2, data3; uint8_t data4[8]; } guid_t;
typedef struct { guid_t interface_guid; uint16_t description[256]; uint32_t state; } interface_info_t;
typedef struct { uint32_t number_of_items; uint32_t index; interface_info_t items[]; } interface_info_list_t;
typedef struct { uint32_t phy_index; uint32_t software_state; uint32_t hardware_state; } phy_radio_state_t;
typedef struct { uint32_t number_of_phys; phy_radio_state_t phys[64]; } radio_state_t;

/* Reads the entry at position (or counts them when info is null): its description, and whether its radio is on. */
static uint32_t read_interface(uint32_t position, interface_info_t *info, int *on)
{
    const char *entry = getenv("WLANAPI_INTERFACES");
    uint32_t count = 0;
    while (entry && *entry)
    {
        const char *end = entry + strcspn(entry, ";");
        const char *equals = memchr(entry, '=', end - entry);
        if (info && count == position)
        {
            const char *description_end = equals ? equals : end;
            for (size_t i = 0; i < 255 && entry + i < description_end; i++)
            {
                info->description[i] = (unsigned char)entry[i];
            }
            *on = equals && end - equals == 3 && strncmp(equals + 1, "on", 2) == 0;
            info->interface_guid.data1 = position + 1;
            info->state = *on ? STATE_CONNECTED : STATE_DISCONNECTED;
        }
        count++;
        entry = *end ? end + 1 : end;
    }
    return count;
}

uint32_t WlanOpenHandle(uint32_t client_version, void *reserved, uint32_t *negotiated_version, void **client_handle)
{
    *negotiated_version = client_version;
    *client_handle = malloc(1);
    return ERROR_SUCCESS;
}

uint32_t WlanCloseHandle(void *client_handle, void *reserved)
{
    free(client_handle);
    return ERROR_SUCCESS;
}

uint32_t WlanEnumInterfaces(void *client_handle, void *reserved, interface_info_list_t **interface_list)
{
    if (!client_handle)
    {
        return ERROR_INVALID_PARAMETER;
    }
    uint32_t count = read_interface(0, NULL, NULL);
    interface_info_list_t *list = calloc(1, sizeof(interface_info_list_t) + count * sizeof(interface_info_t));
    int on;
    list->number_of_items = count;
    for (uint32_t i = 0; i < count; i++)
    {
        read_interface(i, &list->items[i], &on);
    }
    *interface_list = list;
    return ERROR_SUCCESS;
}

uint32_t WlanQueryInterface(void *client_handle, const guid_t *interface_guid, uint32_t opcode, void *reserved,
                            uint32_t *data_size, void **data, uint32_t *opcode_value_type)
{
    interface_info_t info = {0};
    int on;
    if (!client_handle)
    {
        return ERROR_INVALID_PARAMETER;
    }
    if (opcode != OPCODE_RADIO_STATE)
    {
        return ERROR_NOT_SUPPORTED;
    }
    if (interface_guid->data1 == 0 || interface_guid->data1 > read_interface(interface_guid->data1 - 1, &info, &on))
    {
        return ERROR_NOT_FOUND;
    }
    radio_state_t *radio_state = calloc(1, sizeof(radio_state_t));
    radio_state->number_of_phys = 1;
    radio_state->phys[0].software_state = on ? RADIO_ON : RADIO_OFF;
    radio_state->phys[0].hardware_state = on ? RADIO_ON : RADIO_OFF;
    *data_size = sizeof(radio_state_t);
    *data = radio_state;
    return ERROR_SUCCESS;
}

void WlanFreeMemory(void *memory)
{
    free(memory);
}
