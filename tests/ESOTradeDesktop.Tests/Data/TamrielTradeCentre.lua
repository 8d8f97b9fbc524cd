TamrielTradeCentreVars =
{
    ["Default"] =
    {
        ["@Tester"] =
        {
            ["$AccountWide"] =
            {
                ["version"] = 1,
                ["ActualVersion"] = 7,
                ["ClientCulture"] = "en",
                ["Settings"] =
                {
                    ["EnableAutoRecordStoreEntries"] = true,
                    ["EnableSelfEntriesUpload"] = true,
                },
                ["NAData"] =
                {
                    ["Guilds"] =
                    {
                        ["Iron Traders"] =
                        {
                            ["KioskLocationID"] = 42,
                            ["LastUpdate"] = 1700000000,
                            ["Entries"] =
                            {
                                [1] =
                                {
                                    ["ID"] = 27036,
                                    ["Name"] = "Essence of \"Health\"",
                                    ["ItemLink"] = '|H0:item:27036:308:50:0:0|h|h',
                                    ["QualityID"] = 3,
                                    ["Level"] = 50,
                                    ["Amount"] = 3,
                                    ["TotalPrice"] = 1000,
                                    ["PotionEffects"] = { [1] = 30, [2] = 2, [3] = 17 },
                                },
                                [2] =
                                {
                                    ["ID"] = 119563,
                                    ["Name"] = "Sealed Blacksmithing Writ",
                                    ["QualityID"] = 4;
                                    ["Level"] = 1;
                                    ["Amount"] = 1;
                                    ["TotalPrice"] = 5000;
                                    ["MasterWritInfo"] = { ["RequiredItemID"] = 43535, ["RequiredQualityID"] = 5, ["NumVoucher"] = 99 },
                                },
                                [3] =
                                {
                                    ["ID"] = nil,
                                    ["Name"] = "Unknown Item",
                                    ["Amount"] = 1,
                                    ["TotalPrice"] = 10,
                                },
                            },
                        },
                        ["Stone Guild"] =
                        {
                            ["KioskLocationID"] = 7,
                            ["LastUpdate"] = 1700000100,
                            ["Entries"] =
                            {
                                {
                                    ["ID"] = 64489,
                                    ["Name"] = "Rubedite Ore",
                                    ["TraitID"] = -1,
                                    ["QualityID"] = 1,
                                    ["Level"] = 0.0,
                                    ["Amount"] = 200,
                                    ["TotalPrice"] = 2400,
                                },
                            },
                        },
                    },
                    ["AutoRecordEntries"] =
                    {
                        ["Guilds"] =
                        {
                            ["Market Hall"] =
                            {
                                ["KioskLocationID"] = 12,
                                ["PlayerListings"] =
                                {
                                    ["@Seller"] =
                                    {
                                        [1] = { ["ID"] = 64489, ["Name"] = "Rubedite Ore", ["Amount"] = 100, ["TotalPrice"] = 1500, ["DiscoverTime"] = NOW-60, ["ExpireTime"] = NOW+86405 },
                                        [2] = { ["ID"] = nil, ["Name"] = "New Item", ["ItemLink"] = "|H0:item:1:1:1|h|h", ["Amount"] = 1, ["TotalPrice"] = 10, ["DiscoverTime"] = NOW-120, ["ExpireTime"] = NOW+3600 },
                                        [3] = { ["ID"] = 1, ["Name"] = "Expired", ["Amount"] = 1, ["TotalPrice"] = 10, ["DiscoverTime"] = NOW-180, ["ExpireTime"] = NOW-30 },
                                        [4] = { ["ID"] = 2, ["Name"] = "Found long ago", ["Amount"] = 1, ["TotalPrice"] = 10, ["DiscoverTime"] = NOW-25200, ["ExpireTime"] = NOW+3600 },
                                        [5] = { ["ID"] = 3, ["Name"] = "Already uploaded", ["Amount"] = 1, ["TotalPrice"] = 10, ["DiscoverTime"] = NOW-900, ["ExpireTime"] = NOW+3600 },
                                    },
                                },
                            },
                            ["No Kiosk"] =
                            {
                                ["PlayerListings"] =
                                {
                                    ["@Other"] = { { ["ID"] = 5, ["Amount"] = 1, ["TotalPrice"] = 10, ["DiscoverTime"] = NOW-60, ["ExpireTime"] = NOW+3600 } },
                                },
                            },
                        },
                    },
                },
            },
        },
    },
}
