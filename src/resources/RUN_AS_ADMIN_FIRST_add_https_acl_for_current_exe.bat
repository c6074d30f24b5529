@echo off
rem Reserves https://+:<HttpsPort>/ for the current user, so that SAT>IP Anywhere Server may listen on it.
rem Run it from the config folder: the HTTPS port is read from settings.json there.
cd /d "%~dp0"
set "ACLUSER=%~1"
if "%ACLUSER%"=="" set "ACLUSER=%USERDOMAIN%\%USERNAME%"
net session >nul 2>&1
if errorlevel 1 (
    powershell -NoProfile -Command "Start-Process -FilePath '%~f0' -ArgumentList '\"%ACLUSER%\"' -Verb RunAs"
    exit /b
)
for /f "usebackq delims=" %%p in (`powershell -NoProfile -Command "(Get-Content -Raw 'settings.json' | ConvertFrom-Json).Settings.HttpsPort"`) do set "HTTPSPORT=%%p"
if "%HTTPSPORT%"=="" (
    echo No HttpsPort found in settings.json
    pause
    exit /b 1
)
netsh http add urlacl url=https://+:%HTTPSPORT%/ user="%ACLUSER%"
pause
