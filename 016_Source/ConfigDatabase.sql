-- Template of the configuration database (ConfigDatabase.sdf), in SQL Server Compact's dialect: the tables and
-- columns ConfigDatabase's statements use; the per-profile maps (AntennasDevicesMap_<profile>,
-- InputsDevicesMap_<profile>) are created by the code. Embedded as WELTETIX.TV.Configuration.ConfigDatabase.sdf;
-- the SQL CE replacement (stubs/SqlServerCe) makes the database from this script when it is first opened.
CREATE TABLE Version (Major int NOT NULL, Minor int NOT NULL);
CREATE TABLE Devices (Id int IDENTITY PRIMARY KEY NOT NULL, DisplayName nvarchar(255), PvrDeviceId nvarchar(255),
  State int);
CREATE TABLE Antennas (Id int IDENTITY PRIMARY KEY NOT NULL, DisplayName nvarchar(255), Config nvarchar(255),
  Type int);
CREATE TABLE Lnbs (Id int IDENTITY PRIMARY KEY NOT NULL, AntennaId int, DiseqcId int, SatelliteId int,
  LowFrequency int, HighFrequency int, SwitchFrequency int);
CREATE TABLE Profiles (Id int IDENTITY PRIMARY KEY NOT NULL, Name nvarchar(255), DisplayName nvarchar(255));
