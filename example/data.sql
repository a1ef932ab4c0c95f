-- The factory data the example's station needs: this DLL version registered for line FT-L1 at
-- site 101, the site itself, 10-character serials, and the limits of part P1's two values.
INSERT INTO JJ_PROGRAM_VERSIONCONTROL (program_name, version, description) VALUES ('AutoRunCard', '2014111701', NULL);
INSERT INTO JJ_PROGRAM_VERSIONCONTROL (program_name, version, description) VALUES ('AutoApi', '2014111701', 'FT-L1,101');
INSERT INTO SH_SITE_VIEW (ws_id, site_name, subline_name, iroute_code, route_code) VALUES (101, 'N-P1-FT', 'FT-L1', 5, 'FT');
INSERT INTO ACTIVEX_AUTO_SNLENGTH (sn_name, sn_length) VALUES ('PACK', 10);
INSERT INTO ACTIVEX_AUTOMATION_DD (dd_key, part_no, columnorder, columnname, ucl, lcl) VALUES (1, 'P1', 1, 'VOLT', 4.3, 4.1);
INSERT INTO ACTIVEX_AUTOMATION_DD (dd_key, part_no, columnorder, columnname, ucl, lcl) VALUES (2, 'P1', 2, 'IR', 30, 10);
