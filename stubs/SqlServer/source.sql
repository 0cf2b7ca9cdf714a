-- SQL Server stand-in seed for tests/dev (not the real server): the source instance.
CREATE LOGIN [sa] WITH PASSWORD = N'Source#Sa1', CHECK_POLICY = OFF;
EXEC sp_addsrvrolemember N'sa', N'sysadmin';
CREATE DATABASE [Sales];
CREATE DATABASE [HR];
CREATE DATABASE [Archive];
CREATE LOGIN [app_reader] WITH PASSWORD = N'Reader#Pw1', DEFAULT_DATABASE = [Sales], CHECK_POLICY = OFF;
CREATE LOGIN [report_admin] WITH PASSWORD = N'Report#Pw1', CHECK_POLICY = OFF;
ALTER LOGIN [report_admin] DISABLE;
EXEC sp_addsrvrolemember N'report_admin', N'dbcreator';
GRANT VIEW SERVER STATE TO [report_admin];
DENY ALTER ANY LOGIN TO [report_admin];
CREATE LOGIN [CORP\jsmith] FROM WINDOWS;

USE [Sales];
CREATE SCHEMA [reporting] AUTHORIZATION [dbo];
CREATE TABLE [dbo].[Orders] ([Id] int NOT NULL PRIMARY KEY, [Customer] nvarchar(100) NULL, [Total] decimal(18, 2) NULL);
CREATE TABLE [reporting].[Summary] ([Day] date NOT NULL, [Total] decimal(18, 2) NULL);
CREATE ROLE [SalesReaders] AUTHORIZATION [dbo];
CREATE USER [report_admin] FOR LOGIN [report_admin] WITH DEFAULT_SCHEMA = [reporting];
EXEC sp_addrolemember N'db_datareader', N'report_admin';
EXEC sp_addrolemember N'SalesReaders', N'report_admin';
GRANT CREATE TABLE TO [report_admin];
GRANT SELECT ON [dbo].[Orders] TO [report_admin];
DENY DELETE ON OBJECT::[dbo].[Orders] TO [report_admin];
GRANT EXECUTE ON SCHEMA::[reporting] TO [report_admin];
ALTER AUTHORIZATION ON SCHEMA::[reporting] TO [report_admin];
CREATE USER [app_reader] FOR LOGIN [app_reader];
EXEC sp_addrolemember N'db_datareader', N'app_reader';

USE [HR];
CREATE TABLE [dbo].[Employees] ([Id] int NOT NULL PRIMARY KEY, [Name] nvarchar(200) NOT NULL);
CREATE USER [report_admin] FOR LOGIN [report_admin];
EXEC sp_addrolemember N'db_datawriter', N'report_admin';
GRANT VIEW DEFINITION TO [report_admin];
CREATE USER [CORP\jsmith] FOR LOGIN [CORP\jsmith];

USE [master];
